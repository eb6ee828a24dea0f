namespace Agent.ControlPanel.Views
{
    using System.Net;
    using System.Net.NetworkInformation;
    using Agent.Data.CollectedData;

    /// <summary>
    /// Represents printer and its last poll metered and printer device properties.
    /// </summary>
    public class PrinterDiscoveryView
    {
        /// <summary>
        /// Gets the printer ip address.
        /// </summary>
        /// <value>Ip address.</value>
        public IPAddress Ip { get; private set; }

        /// <summary>
        /// Gets the printer ip address string representation.
        /// </summary>
        /// <value>The ip text.</value>
        public string IpText { get { return this.Ip.ToString(); } }

        /// <summary>
        /// Gets printer mac address.
        /// </summary>
        /// <value>Mac address.</value>
        public PhysicalAddress Mac { get; private set; }

        /// <summary>
        /// Gets printer serial number.
        /// </summary>
        /// <value>The serial.</value>
        public string Serial { get; private set; }

        /// <summary>
        /// Gets printer description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; private set; }

        /// <summary>
        /// Gets printer device discovery time.
        /// </summary>
        /// <value>The discovery time.</value>
        public string Discovery { get; private set; }

        /// <summary>
        /// Gets the last agent poll to printer device time.
        /// </summary>
        /// <value>The last poll to printer time.</value>
        public string LastPoll { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="PrinterDiscoveryView"/> is hidden.
        /// </summary>
        /// <value><c>true</c> if is hidden; otherwise, <c>false</c>.</value>
        public bool IsHidden { get; private set; }

        /// <summary>
        /// Gets printer vendor name.
        /// </summary>
        /// <value>The name of the vendor.</value>
        public string VendorName { get; private set; }

        /// <summary>
        /// Gets printer model name.
        /// </summary>
        /// <value>The name of the model.</value>
        public string ModelName { get; private set; }

        /// <summary>
        /// Gets a value indicating how many black and white pages, the printer has printed
        /// </summary>
        /// <value>The print bw.</value> 
        public string PrintBw { get; private set; }

        /// <summary>
        /// Gets a value indicating how many color pages, the printer has printed
        /// </summary>
        /// <value>The print color.</value>
        public string PrintColor { get; private set; }

        /// <summary>
        /// Gets a value indicating how many black and white pages, the printer has copied
        /// </summary>
        /// <value>The copy bw.</value>
        public string CopyBw { get; private set; }

        /// <summary>
        /// Gets a value indicating how many color pages, the printer has copied
        /// </summary>
        /// <value>The copy color.</value>
        public string CopyColor { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrinterDiscoveryView"/> class.
        /// </summary>
        /// <param name="p">Discovery data.</param>
        /// <param name="pp">Poll data.</param>
        public PrinterDiscoveryView(DiscoveredPrinter p, PrinterPollResult pp = null)
        {
            // IpText calls ToString on this value, so reading IpText throws if the discovery data
            // has no address.
            this.Ip = p.IpAddress;
            // When a poll result is given, its MAC address is always used in place of the
            // discovered one, so the newer reading wins.
            this.Mac = pp != null ? pp.MacAddress : p.MacAddress; 
            this.Description = p.Description;
            this.Discovery = p.DiscoveryTime.ToString();
            // With no poll result, the last-poll column shows the placeholder text instead of a
            // time.
            this.LastPoll = pp != null ? pp.MeterTime.ToString() : Cultures.Resources.NA;
            this.IsHidden = p.IsHidden;

            // Vendor, model and serial come only from the poll; discovery data supplies none of
            // them.
            if (pp != null)
            {
                this.VendorName = pp.Manufacturer;
                this.ModelName = pp.Model;
                this.Serial = pp.SerialNumber;

                // A missing counter is left null here, not set to the NA placeholder, so a polled
                // printer can show an empty counter where an unpolled one shows NA.
                if (pp.PrintBw.HasValue)
                {
                    this.PrintBw = pp.PrintBw.Value.ToString();
                }

                if (pp.PrintColor.HasValue)
                {
                    this.PrintColor = pp.PrintColor.Value.ToString();
                }

                if (pp.CopyBw.HasValue)
                {
                    this.CopyBw = pp.CopyBw.Value.ToString();
                }

                if (pp.CopyColor.HasValue)
                {
                    this.CopyColor = pp.CopyColor.Value.ToString();
                }
            }
            else
            {
                // Without a poll, every poll-derived field shows the placeholder, while the IP,
                // MAC, description, discovery time and hidden flag still come from the discovery
                // data.
                this.Serial = Cultures.Resources.NA;
                this.VendorName = Cultures.Resources.NA;
                this.ModelName = Cultures.Resources.NA;
                this.PrintBw = Cultures.Resources.NA;
                this.PrintColor = Cultures.Resources.NA;
                this.CopyBw = Cultures.Resources.NA;
                this.CopyColor = Cultures.Resources.NA;
            }
        }
    }
}
