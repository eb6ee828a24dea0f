/*
 * Shows one polled printer's details: its identity, page counters, toner levels, and tables of
 * supplies, input trays, output trays and covers. The constructor adds text columns to four of the
 * grids from static maps of header to property path. WindowLoaded then fills the text fields from
 * PrinterToShow and points each grid at its rows. PrinterToShow can come from the constructor or
 * from the public field, but it must be set before the window loads; if it is null, the load
 * handler shows a message and closes the window. The polling wrapper is used only to open the
 * readings log for the same printer.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Agent.ControlPanel.Branding;
using Agent.ControlPanel.Cultures;
using Agent.Data.CollectedData;
using Agent.Data.Helpers;
using Agent.Data.Remote;

namespace Agent.ControlPanel.Views
{
    public partial class PrinterInfo : Window
    {
        /// <summary>
        /// Passed on to ReaderLogWindow when the readings log is opened; nothing else here uses it.
        /// </summary>
        readonly IPollingWrapper _pollingWrapper;

        /// <summary>
        /// Read in WindowLoaded and in ReadingsLogClick, so it can be assigned after construction
        /// as long as that happens before the window loads. Its Id and MeterTime also select what
        /// the readings log shows.
        /// </summary>
        public PrinterPollResult PrinterToShow;

        /// <summary>
        /// InitializeComponent must run before the grids are configured, because it creates the
        /// named controls such as grdSupplies.
        /// </summary>
        public PrinterInfo(IPollingWrapper pollingWrapper, PrinterPollResult showPrinter = null)
        {
            Icon = Branding.Branding.Icon;
            _pollingWrapper = pollingWrapper;
            PrinterToShow = showPrinter;
            InitializeComponent();

            // The toner grid is only made read-only here and gets no columns in this constructor,
            // unlike the other four grids.
            grdToners.IsReadOnly = true;

            grdSupplies.IsReadOnly = true;
            // Each map entry becomes one text column: the key is the header text and the value is
            // the property path bound on each row object. The same pattern repeats below for
            // inputs, outputs and covers.
            foreach (var hd in HeadersSupplies)
            {
                var comHdr1 = new DataGridTextColumn
                              {
                                  Header = hd.Key,
                                  Binding = new Binding(hd.Value)
                              };
                grdSupplies.Columns.Add(comHdr1);
            }

            grdInputs.IsReadOnly = true;
            foreach (var hd in HeadersInputs)
            {
                var comHdr1 = new DataGridTextColumn
                              {
                                  Header = hd.Key,
                                  Binding = new Binding(hd.Value)
                              };
                grdInputs.Columns.Add(comHdr1);
            }

            grdOutputs.IsReadOnly = true;
            foreach (var hd in HeadersOutputs)
            {
                var comHdr1 = new DataGridTextColumn
                              {
                                  Header = hd.Key,
                                  Binding = new Binding(hd.Value)
                              };
                grdOutputs.Columns.Add(comHdr1);
            }

            grdCovers.IsReadOnly = true;
            foreach (var hd in HeadersCovers)
            {
                var comHdr1 = new DataGridTextColumn
                              {
                                  Header = hd.Key,
                                  Binding = new Binding(hd.Value)
                              };
                grdCovers.Columns.Add(comHdr1);
            }
        }

        /// <summary>
        /// The resource strings are read once, when the static fields initialize, so headers use
        /// the culture active at that moment. Because header text is the key, two resources with
        /// identical text would make this initializer throw a duplicate-key exception.
        /// </summary>
        static readonly Dictionary<string, string> HeadersSupplies = new Dictionary<string, string>
                                                                     {
                                                                         {Cultures.Resources.SupplyType, "TypeText"},
                                                                         {Cultures.Resources.Description, "Description"},
                                                                         {Cultures.Resources.MaxCapacity, "MaxCapacityText"},
                                                                         {Cultures.Resources.Level, "LevelText"},
                                                                         {Cultures.Resources.Units, "UnitsText"},
                                                                         {Cultures.Resources.Colorant, "ColorantValue"}
                                                                     };

        /// <summary>
        /// Row objects must expose these property names. A path that does not exist leaves the cell
        /// empty, because WPF binding failures do not throw.
        /// </summary>
        static readonly Dictionary<string, string> HeadersInputs = new Dictionary<string, string>
                                                                   {
                                                                       {Cultures.Resources.Description, "Description"},
                                                                       {Cultures.Resources.MaxCapacity, "MaxCapacityText"},
                                                                       {Cultures.Resources.CurrentCapacity, "CurrentCapacityText"},
                                                                       {Cultures.Resources.Status, "StatusText"}
                                                                   };

        /// <summary>
        /// Output trays use the same four columns as input trays.
        /// </summary>
        static readonly Dictionary<string, string> HeadersOutputs = new Dictionary<string, string>
                                                                    {
                                                                        {Cultures.Resources.Description, "Description"},
                                                                        {Cultures.Resources.MaxCapacity, "MaxCapacityText"},
                                                                        {Cultures.Resources.CurrentCapacity, "CurrentCapacityText"},
                                                                        {Cultures.Resources.Status, "StatusText"}
                                                                    };

        /// <summary>
        /// Covers show only a description and a status.
        /// </summary>
        static readonly Dictionary<string, string> HeadersCovers = new Dictionary<string, string>
                                                                   {
                                                                       {Cultures.Resources.Description, "Description"},
                                                                       {Cultures.Resources.Status, "StatusText"}
                                                                   };

        /// <summary>
        /// Turns a toner reading into display text. A missing reading shows N/A, -3 shows Low, -2
        /// shows Unknown and -1 shows Other. Any other value, including other negatives such as -4,
        /// goes through the reading's own ToString.
        /// </summary>
        string FormatTonerLevel(MeterReading<int> val)
        {
            if(!val.HasValue)
            {
                return Cultures.Resources.NA;
            }
            // Val.Value is read only after HasValue has been confirmed above.
            if(val.Value == -3)
            {
                return Cultures.Resources.Low;
            }
            if(val.Value == -2)
            {
                return Cultures.Resources.Unknown;
            }
            if(val.Value == -1)
            {
                return Cultures.Resources.Other;
            }
            return val.ToString();
        }

        /// <summary>
        /// Fills every field and grid from PrinterToShow.
        /// </summary>
        void WindowLoaded(object sender, RoutedEventArgs e)
        {
            var pr = PrinterToShow;
            // With no printer, the message is shown modally and the window closes. The return
            // stops the rest of the method from dereferencing null.
            if(pr == null)
            {
                new ErrorMessageBox(Cultures.Resources.NoDataCollectedForThisPrinter, Cultures.Resources.Info).ShowDialog();
                Close();
                return;
            }
            printerName.Text = pr.Name;
            // IpAddress and MacAddress are dereferenced directly, so both must be non-null for any
            // printer shown here.
            ipAddress.Text = pr.IpAddress.ToString();
            mac.Text = pr.MacAddress.AsText();
            printerKey.Text = pr.PrinterKey;

            manuf.Text = pr.Manufacturer;
            model.Text = pr.Model;
            sn.Text = pr.SerialNumber;
            technology.Text = pr.TechnologyText;

            // Each optional value is written only when present, so a missing value leaves its text
            // block with its initial text instead of empty text.
            if(pr.IsColor.HasValue)
            {
                isColor.Text = pr.IsColor.Value ? Cultures.Resources.Yes : Cultures.Resources.No;
            }
            if(pr.PrintTotal.HasValue)
            {
                printTotal.Text = pr.PrintTotal.Value.ToString();
            }
            if(pr.PrintBw.HasValue)
            {
                printBw.Text = pr.PrintBw.Value.ToString();
            }
            if(pr.PrintColor.HasValue)
            {
                printColor.Text = pr.PrintColor.Value.ToString();
            }
            if(pr.PrintColorLevel1.HasValue)
            {
                printColor1.Text = pr.PrintColorLevel1.Value.ToString();
            }
            if(pr.PrintColorLevel2.HasValue)
            {
                printColor2.Text = pr.PrintColorLevel2.Value.ToString();
            }
            if(pr.PrintColorLevel3.HasValue)
            {
                printColor3.Text = pr.PrintColorLevel3.Value.ToString();
            }

            if(pr.CopyTotal.HasValue)
            {
                copyTotal.Text = pr.CopyTotal.Value.ToString();
            }
            if(pr.CopyBw.HasValue)
            {
                copyBw.Text = pr.CopyBw.Value.ToString();
            }
            if(pr.CopyColor.HasValue)
            {
                copyColor.Text = pr.CopyColor.Value.ToString();
            }

            if(pr.ScanTotal.HasValue)
            {
                scanTotal.Text = pr.ScanTotal.Value.ToString();
            }
            if(pr.ScanBw.HasValue)
            {
                scanBw.Text = pr.ScanBw.Value.ToString();
            }
            if(pr.ScanColor.HasValue)
            {
                scanColor.Text = pr.ScanColor.Value.ToString();
            }

            if(pr.FaxTotal.HasValue)
            {
                faxTotal.Text = pr.FaxTotal.Value.ToString();
            }
            if(pr.FaxBw.HasValue)
            {
                faxBw.Text = pr.FaxBw.Value.ToString();
            }
            if(pr.FaxColor.HasValue)
            {
                faxColor.Text = pr.FaxColor.Value.ToString();
            }
            if(pr.LifeCountA4.HasValue)
            {
                lifeCountA4.Text = pr.LifeCountA4.Value.ToString();
            }
            if(pr.LifeCountA3.HasValue)
            {
                lifeCountA3.Text = pr.LifeCountA3.Value.ToString();
            }
            if(pr.A3PrintTotal.HasValue)
            {
                a3PrintTotal.Text = pr.A3PrintTotal.Value.ToString();
            }
            if(pr.A3PrintBw.HasValue)
            {
                a3PrintBw.Text = pr.A3PrintBw.Value.ToString();
            }
            if(pr.A3PrintColor.HasValue)
            {
                a3PrintColor.Text = pr.A3PrintColor.Value.ToString();
            }
            if(pr.A3CopyTotal.HasValue)
            {
                a3CopyTotal.Text = pr.A3CopyTotal.Value.ToString();
            }
            if(pr.A3CopyBw.HasValue)
            {
                a3CopyBw.Text = pr.A3CopyBw.Value.ToString();
            }

            if(pr.A3CopyColor.HasValue)
            {
                a3CopyColor.Text = pr.A3CopyColor.Value.ToString();
            }
            if(pr.A5Total.HasValue)
            {
                a5Total.Text = pr.A5Total.Value.ToString();
            }
            if(pr.A5Bw.HasValue)
            {
                a5Bw.Text = pr.A5Bw.Value.ToString();
            }
            if(pr.A5Color.HasValue)
            {
                a5Color.Text = pr.A5Color.Value.ToString();
            }

            if(pr.DuplexTotal.HasValue)
            {
                duplexTotal.Text = pr.DuplexTotal.Value.ToString();
            }
            if(pr.DuplexBw.HasValue)
            {
                duplexBw.Text = pr.DuplexBw.Value.ToString();
            }
            if(pr.DuplexColor.HasValue)
            {
                duplexColor.Text = pr.DuplexColor.Value.ToString();
            }

            // Builds four fixed rows, one per toner colour. Level, capacity and remaining pages
            // each go through FormatTonerLevel, so every toner cell is text.
            var collection = new List<TonerInfo>
                             {
                                 new TonerInfo
                                 {
                                     TonerName = Cultures.Resources.Black,
                                     Level = FormatTonerLevel(pr.TonerLevelBlack),
                                     MaxCapacity = FormatTonerLevel(pr.TonerMaxCapacityBlack),
                                     RemainingPages = FormatTonerLevel(pr.TonerRemainingPagesBlack)
                                 },
                                 new TonerInfo
                                 {
                                     TonerName = Cultures.Resources.Cyan,
                                     Level = FormatTonerLevel(pr.TonerLevelCyan),
                                     MaxCapacity = FormatTonerLevel(pr.TonerMaxCapacityCyan),
                                     RemainingPages = FormatTonerLevel(pr.TonerRemainingPagesCyan)
                                 },
                                 new TonerInfo
                                 {
                                     TonerName = Cultures.Resources.Magenta,
                                     Level = FormatTonerLevel(pr.TonerLevelMagenta),
                                     MaxCapacity = FormatTonerLevel(pr.TonerMaxCapacityMagenta),
                                     RemainingPages = FormatTonerLevel(pr.TonerRemainingPagesMagenta)
                                 },
                                 new TonerInfo
                                 {
                                     TonerName = Cultures.Resources.Yellow,
                                     Level = FormatTonerLevel(pr.TonerLevelYellow),
                                     MaxCapacity = FormatTonerLevel(pr.TonerMaxCapacityYellow),
                                     RemainingPages = FormatTonerLevel(pr.TonerRemainingPagesYellow)
                                 }
                             };

            // The Items collection must be empty before ItemsSource is set, because WPF throws if
            // items were added directly. The same clearing precedes each grid below.
            grdToners.Items.Clear();
            grdToners.ItemsSource = collection;

            // These grids bind straight to the printer's own lists. Their rows are the list
            // objects, read through the property paths from the header maps.
            grdSupplies.Items.Clear();
            grdSupplies.ItemsSource = pr.Supplies;

            grdInputs.Items.Clear();
            grdInputs.ItemsSource = pr.InputTrays;

            grdOutputs.Items.Clear();
            grdOutputs.ItemsSource = pr.OutputTrays;

            grdCovers.Items.Clear();
            grdCovers.ItemsSource = pr.Covers;
        }

        void CloseWindowClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void ReadingsLogClick(object sender, RoutedEventArgs e)
        {
            // A null printer Id is passed as 0. PrinterToShow is dereferenced without a check;
            // this relies on WindowLoaded having closed the window when no printer was given. The
            // log opens modally and is owned by this window.
            var window = new ReaderLogWindow(_pollingWrapper, PrinterToShow.Id ?? 0, PrinterToShow.MeterTime)
                         {
                             Owner = this
                         };
            window.ShowDialog();
        }
    }

    /// <summary>
    /// Row type for the toner grid. All four properties are preformatted strings, so the grid shows
    /// only text.
    /// </summary>
    class TonerInfo
    {
        public string TonerName { get; set; }
        public string Level { get; set; }
        public string MaxCapacity { get; set; }
        public string RemainingPages { get; set; }
    }
}
