using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;
using Agent.Data.Helpers;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// Represents a polled printer, or in other words the details of a M2P_POLL_PRINTER record.
	/// This record is of all the details of a specific printer's poll, or when it was checked/polled.
	/// </summary>
	[DataContract (Name = "PolledPrinter", Namespace = "Agent")]
	[KnownType (typeof (IPAddress))]
	public class PrinterPollResult
	{
		/// <summary>
		/// Primary key.
		/// </summary>
		[DataMember]
		public long? Id { get; set; }

		/// <summary>
		/// The printer discovery information.
		/// </summary>
		[DataMember]
		public long? DiscoveryId { get; private set; }

		/// <summary>
		/// The printer discovery information.
		/// </summary>
		[DataMember]
		public DiscoveredPrinter Discovery { get; private set; }

		/// <summary>
		/// Tracks which poll each printer was collected from.
		/// </summary>
		public long? PollId { get; set; }

		/// <summary>
		/// Address the printer was polled at.
		/// </summary>
		[DataMember]
		public IPAddress IpAddress { get; private set; }

		/// <summary>
		/// SNMP community the printer was polled with.
		/// </summary>
		[DataMember]
		public string Community { get; private set; }

		/// <summary>
		/// MAC address read from the printer; PhysicalAddress.None when unknown. Serialized as its bytes.
		/// </summary>
		[IgnoreDataMember]
		public PhysicalAddress MacAddress
		{
			get { return _macAddressData == null ? PhysicalAddress.None : new PhysicalAddress (_macAddressData); }
			set { _macAddressData = value?.GetAddressBytes (); }
		}

		[DataMember (Name = "MacAddressData")]
		private byte[] _macAddressData;

		/// <summary>
		/// sysObjectID of the device, without the leading dot.
		/// </summary>
		[DataMember]
		public string SysObjectId { get; set; }

		/// <summary>
		/// Key of the printer model the device was resolved to.
		/// </summary>
		[DataMember]
		public string PrinterKey { get; set; }

		/// <summary>
		/// Name of the printer, mapped to the Extended.System.Name OID.
		/// </summary>
		[DataMember]
		public string Name { get; set; }

		/// <summary>
		/// Name of the printer manufacturer, mapped to the Printer.Generic.General.Vendor OID.
		/// </summary>
		[DataMember]
		public string Manufacturer { get; set; }

		/// <summary>
		/// Identifies if the printer device supports color printing, mapped to the Extended.Device.IsColor OID.
		/// </summary>
		[DataMember]
		public bool? IsColor { get; set; }

		/// <summary>
		/// Printer model/type, mapped to the Extended.Device.ModelName OID
		/// </summary>
		[DataMember]
		public string Model { get; set; }

		/// <summary>
		/// Printer's serial number, mapped to the Extended.Device.SerialNumber OID
		/// </summary>
		[DataMember]
		public string SerialNumber { get; set; }

		/// <summary>
		/// Physical location of printer, may be a standard field or assigned by an administrator in the vendor's toolset,
		/// mapped to the Extended.System.Name OID.
		/// </summary>
		[DataMember]
		public string Location { get; set; }

		/// <summary>
		/// The grand total of printed impressions, the total up all print jobs by the printer,
		/// mapped to the Extended.Print.TotalGrandTotal OID.
		/// </summary>
		[DataMember]
		public long? PrintTotal { get; set; }

		/// <summary>
		/// The total of printed black and white impressions, the total up all black and white print jobs by the printer,
		/// mapped to the Extended.Print.BwGrandTotal OID.
		/// </summary>
		[DataMember]
		public long? BwTotal { get; set; }

		/// <summary>
		/// The total of printed color impressions, the total up all color print jobs by the printer,
		/// mapped to the Extended.Print.ColorGrandTotal OID.
		/// </summary>
		[DataMember]
		public long? ColorTotal { get; set; }

		/// <summary>
		/// Total grayscale/single color printed impressions, this meter tracks black and single color prints,
		/// both prints and copies.
		/// Mapped to the Extended.Print.MonoOr2ColorGrandTotal OID.
		/// </summary>
		[DataMember]
		public long? PrintBw { get; set; }

		/// <summary>
		/// Total black and white pages over A4 size printed, represents pages over A4 (legal sized) that were Black only.
		/// Mapped to the Extended.Print.MonoOr2ColorA4OrLess OID.
		/// </summary>
		[DataMember]
		public long? PrintBwTotal { get; set; }

		/// <summary>
		/// Print Color A4 represents pages equal or less than A4 (letter sized), containing 3 or more colors.
		/// Mapped to the Extended.Print.Color3ColorsOrMoreA4OrLess.
		/// </summary>
		[DataMember]
		public long? PrintColor { get; set; }

		/// <summary>
		/// Print Color represents all pages printed that contain 3 or more colors.
		/// Mapped to the Extended.Print.Color3ColorsOrMore.
		/// </summary>
		[DataMember]
		public long? PrintBwImpressions { get; set; }

		/// <summary>
		/// Provides the count of color prints where color mode was selected, where all impressions contained greater than
		/// 1% coverage in all color planes. Printers that do not support this level of detail will have the full color count
		/// mapped here. Maps to the Extended.Print.Color3ColorsOrMoreLevel1 OID.
		/// </summary>
		[DataMember]
		public long? PrintColorLevel1 { get; set; }

		/// <summary>
		/// Provides the count of color prints where auto-color mode was selected, and any page has impressions that meet
		/// the percent coverage limit defined in MFD settings. The meter will count one-sided and two-sided
		/// color prints as a single impression. Printers that do not support this level of detail will have the full
		/// color count mapped here. Maps to the Extended.Print.Color3ColorsOrMoreLevel2 OID.
		/// </summary>
		[DataMember]
		public long? PrintColorLevel2 { get; set; }

		/// <summary>
		/// Provides the count of color prints where auto-color mode was selected, and any page has impressions of any
		/// percent coverage of Cyan, Magenta, or Yellow pigments. Printers that do not support this level of detail will
		/// have the full color count mapped here.
		/// Maps to the Extended.Print.Color3ColorsOrMoreLevel3 OID.
		/// </summary>
		[DataMember]
		public long? PrintColorLevel3 { get; set; }

		/// <summary>
		/// Represents a count of pages printed, where any page has impressions on the printed media, where each back-side
		/// and front-side image by the hardware counts as a single impression on the printed media.
		/// Mapped to the Extended.Print.PageImpressA4OrLess OID.
		/// </summary>
		[DataMember]
		public long? PrintImpressionsTotal { get; set; }

		/// <summary>
		/// Print color total is all pages printed that contain 3 or more colors.
		/// Maps to the Extended.Print.Color3ColorsOrMore OID.
		/// </summary>
		[DataMember]
		public long? PrintColorTotal { get; set; }

		/// <summary>
		/// The total copies made, this counter is a total of black+single colors and color copies.
		/// Mapped to the Extended.Copier.TotalGrandTotal OID.
		/// </summary>
		[DataMember]
		public long? CopyTotal { get; set; }

		/// <summary>
		/// Total grayscale/single color copies, this meter tracks black and single color copies.
		/// Mapped to the Extended.Copier.MonoOr2ColorGrandTotal OID.
		/// </summary>
		[DataMember]
		public long? CopyBw { get; set; }

		/// <summary>
		/// The total color copies made, this meter contains ONLY color copies. Black or black + single printed colors will
		/// be counted in the Copy Black meter ONLY.
		/// Mapped to the Extended.Copier.ColorGrandTotal OID.
		/// </summary>
		[DataMember]
		public long? CopyColor { get; set; }

		/// <summary>
		/// Total number of faxes sent from the printer.
		/// This meter may include black, grayscale, single color and multi color fax (color fax).
		/// Mapped to the Extended.Fax.TotalGrandTotal OID.
		/// </summary>
		[DataMember]
		public long? FaxTotal { get; set; }

		/// <summary>
		/// Gets or sets whether the B&W or Grayscale meter is a component of the TotalGrandTotal meter.
		/// </summary>
		[DataMember]
		public bool FaxBwIncludedInTotals { get; set; }

		/// <summary>
		/// Total grayscale/single color faxes sent by the device. This meter counts black and single color faxes sent.
		/// Mapped to the Extended.Fax.MonoOr2ColorGrandTotal OID
		/// </summary>
		[DataMember]
		public long? FaxBw { get; set; }

		/// <summary>
		/// Gets or sets whether the Color meter is a component of the TotalGrandTotal meter.
		/// </summary>
		[DataMember]
		public bool FaxColorIncludedInTotals { get; set; }

		/// <summary>
		/// Total of faxes sent that contain color, if the device has a black-only color mode, then the value
		/// of all Color faxes will be 0.
		/// Mapped to the Extended.Fax.ColorGrandTotal OID.
		/// </summary>
		[DataMember]
		public long? FaxColor { get; set; }

		/// <summary>
		/// Total of scans made, this meter may include scans made to an email, file, fax, or USB destination.
		/// Mapped to the Extended.Scanner.TotalGrandTotal OID.
		/// </summary>
		[DataMember]
		public long? ScanTotal { get; set; }

		/// <summary>
		/// Gets or sets whether the B&W or Grayscale meter is a component of the TotalGrandTotal meter.
		/// </summary>
		[DataMember]
		public bool ScanBwIncludedInTotals { get; set; }

		/// <summary>
		/// This meter tracks black and single color scans made by the device's scanner.
		/// Mapped to the Extended.Scanner.MonoOr2ColorGrandTotal OID.
		/// </summary>
		[DataMember]
		public long? ScanBw { get; set; }

		/// <summary>
		/// Gets or sets whether the color meter is a component of the TotalGrandTotal meter.
		/// </summary>
		[DataMember]
		public bool ScanColorIncludedInTotals { get; set; }

		/// <summary>
		/// This meter tracks color (3 colors or more) scans made by the device's scanner.
		/// Mapped to the Extended.Scanner.ColorGrandTotal OID.
		/// </summary>
		[DataMember]
		public long? ScanColor { get; set; }

		/// <summary>
		/// Black toner level as a percent, mapped to the Extended.SupplyPercent.Black OID.
		/// </summary>
		[DataMember]
		public MeterReading<int> TonerLevelBlack { get; set; }

		/// <summary>
		/// Cyan toner level as a percent, mapped to the Extended.SupplyPercent.Cyan OID.
		/// </summary>
		[DataMember]
		public MeterReading<int> TonerLevelCyan { get; set; }

		/// <summary>
		/// Magenta toner level as a percent, mapped to the Extended.SupplyPercent.Magenta OID.
		/// </summary>
		[DataMember]
		public MeterReading<int> TonerLevelMagenta { get; set; }

		/// <summary>
		/// Yellow toner level as a percent, mapped to the Extended.SupplyPercent.Yellow OID.
		/// </summary>
		[DataMember]
		public MeterReading<int> TonerLevelYellow { get; set; }

		/// <summary>
		/// This meter is designed to track the primary use of the printer, letters, paper under or equal to 8.5x11inch and A4.
		/// This meter will provide a count of media as letter, legal(white plastic tray), and A4(white plastic tray).
		/// If your device has a grey plastic tray, the paper size will not fall to this counter. Grey and silver trays
		/// will register under the 'Grey Plastic Tray Paper' meter which falls under the A5 counters.
		/// This Meter counts pages not images. When two sided printing occurs, Life Count A4 will not increase.
		/// Mapped to the Extended.Print.LifeCountA4 OID.
		/// </summary>
		[DataMember]
		public long? LifeCountA4 { get; set; }

		/// <summary>
		/// The finished pages printed, we call this TotalGrandTotal.
		/// Mapped to the Extended.Print.DuplexTotal OID.
		/// </summary>
		[DataMember]
		public long? DuplexTotal { get; set; }

		/// <summary>
		/// Finished B&W/Single color, thi is the BW or grayscale meter for finished pages.
		/// Mapped to the Extended.Print.DuplexMonoOr2Color OID.
		/// </summary>
		[DataMember]
		public long? DuplexBw { get; set; }

		/// <summary>
		/// Finished color pages printed, also referred to as color pages.
		/// Mapped to the Extended.Print.Duplex3ColorsOrMore OID.
		/// </summary>
		[DataMember]
		public long? DuplexColor { get; set; }

		/// <summary>
		/// Total meter for all A3 pages.
		/// Mapped to the Extended.Print.ImpressA3 OID.
		/// </summary>
		[DataMember]
		public long? A3PrintTotal { get; set; }

		/// <summary>
		/// B&W/Single color printed on A3 media, image is on printed media.
		/// Mapped to the Extended.Print.MonoOr2ColorA3 OID.
		/// </summary>
		[DataMember]
		public long? A3PrintBw { get; set; }

		/// <summary>
		/// Gets or sets whether the B&W or Grayscale meter is a component of the total meter.
		/// </summary>
		[DataMember]
		public bool A3PrintBwIncludedInTotals { get; set; }

		/// <summary>
		/// Color pages printed on A3 media, image is on printed media.
		/// Mapped to the Extended.Print.Color3ColorsOrMoreA3 OID.
		/// </summary>
		[DataMember]
		public long? A3PrintColor { get; set; }

		/// <summary>
		/// Gets or sets whether the color meter is a component of the total meter.
		/// </summary>
		[DataMember]
		public bool A3PrintColorIncludedInTotals { get; set; }

		/// <summary>
		/// The sum of all A5 totals. Counts pages when printed.
		/// Mapped to the Extended.Print.TotalA5PageCount OID.
		/// </summary>
		[DataMember]
		public long? A5Total { get; set; }

		/// <summary>
		/// B&W/Single color printed on A5 media, counts all finished pages printed.
		/// Mapped to the Extended.Print.MonoOr2ColorA5 OID.
		/// </summary>
		[DataMember]
		public long? A5Bw { get; set; }

		/// <summary>
		/// Color pages printed on A5 size media.
		/// Mapped to the Extended.Print.Color3ColorsOrMoreA5 OID.
		/// </summary>
		[DataMember]
		public long? A5Color { get; set; }

		/// <summary>
		/// Printed pages counted on white plastic tray paper(press 'Types and Sizes' on control panel as well).
		/// Mapped to the Extended.Key.Black OID.
		/// </summary>
		[DataMember]
		public MeterReading<int> TonerMaxCapacityBlack { get; set; }

		/// <summary>
		/// Printed pages counted on white plastic tray paper (press 'Types and Sizes' on control panel as well).
		/// Mapped to the Extended.Key.Cyan OID.
		/// </summary>
		[DataMember]
		public MeterReading<int> TonerMaxCapacityCyan { get; set; }

		/// <summary>
		/// This meter tracks pages printed on white plastic tray paper (press 'Types and Sizes' on control panel as well).
		/// Mapped to the Extended.Key.Magenta OID.
		/// </summary>
		[DataMember]
		public MeterReading<int> TonerMaxCapacityMagenta { get; set; }

		/// <summary>
		/// Printed pages counted on white plastic tray paper (press 'Types and Sizes' on control panel as well).
		/// Mapped to the Extended.Key.Yellow page count.
		/// </summary>
		[DataMember]
		public MeterReading<int> TonerMaxCapacityYellow { get; set; }

		/// <summary>
		/// In device millimeters of black toner left in device.
		/// Mapped to the Extended.SupplyPages.Black OID.
		/// </summary>
		[DataMember]
		public MeterReading<int> TonerRemainingPagesBlack { get; set; }

		/// <summary>
		/// In device millimeters of cyan toner left in device.
		/// Mapped to the Extended.SupplyPages.Cyan OID.
		/// </summary>
		[DataMember]
		public MeterReading<int> TonerRemainingPagesCyan { get; set; }

		/// <summary>
		/// In device millimeters of magenta toner left in device.
		/// Mapped to the Extended.SupplyPages.Magenta OID.
		/// </summary>
		[DataMember]
		public MeterReading<int> TonerRemainingPagesMagenta { get; set; }

		/// <summary>
		/// In device millimeters of yellow toner left in device.
		/// Mapped to the Extended.SupplyPages.Yellow OID.
		/// </summary>
		[DataMember]
		public MeterReading<int> TonerRemainingPagesYellow { get; set; }

		/// <summary>
		/// This meter is designed to track prints from A4 and A3 sized paper, in an alternative manner to differentiate
		/// usage without requiring the use of a learning period or discounting tray paper.
		/// Mapped to the Extended.Print.LifeCountA3 OID.
		/// </summary>
		[DataMember]
		public long? LifeCountA3 { get; set; }

		/// <summary>
		/// Total A3 copies made.
		/// MAPPED TO Extended.Copier.ImpressA3 OID.
		/// </summary>
		[DataMember]
		public long? A3CopyTotal { get; set; }

		/// <summary>
		/// Gets or sets B&W/Single color copies made, this value does not include color copies.
		/// MAPPED TO Extended.Copier.MonoOr2ColorA3 OID.
		/// </summary>
		[DataMember]
		public long? A3CopyBw { get; set; }

		/// <summary>
		/// Gets or sets whether the B&W or Grayscale meter is a component of the total meter.
		/// </summary>
		[DataMember]
		public bool A3CopyBwIncludedInTotals { get; set; }

		/// <summary>
		/// Total color A3 copies made.
		/// Mapped to the Extended.Copier.Color3ColorsOrMoreA3 OID.
		/// </summary>
		[DataMember]
		public long? A3CopyColor { get; set; }

		/// <summary>
		/// Gets or sets whether the color meter is a component of the total meter.
		/// </summary>
		[DataMember]
		public bool A3CopyColorIncludedInTotals { get; set; }
		/// <summary>
		/// Marks the time that the meter was gathered from the device.
		/// </summary>
		[DataMember]
		public DateTime MeterTime { get; set; }

		/// <summary>
		/// The current list of alerts the printer has.
		/// Only used for TCM printers right now.
		/// </summary>
		[DataMember]
		public List<PrinterAlert> Alerts { get; set; }

		/// <summary>
		/// Members from here through Custom2Total are not copied by the (Poll, DiscoveredPrinter, src) constructor and are
		/// not checked by HasAnyMeterCollected.
		/// </summary>
		[DataMember]
		public long? PageCount { get; set; }

		[DataMember]
		public long? PowerOnCount { get; set; }

		[DataMember]
		public long? SysUptime { get; set; }

		[DataMember]
		public long? DeviceStatus { get; set; }

		[DataMember]
		public long? PrinterStatus { get; set; }

		[DataMember]
		public long? A3FaxBw { get; set; }
		[DataMember]
		public long? A3FaxColor { get; set; }
		[DataMember]
		public long? A3FaxMonoOr2Color { get; set; }
		[DataMember]
		public long? A3ScanBw { get; set; }
		[DataMember]
		public long? A3ScanColor { get; set; }
		[DataMember]
		public long? A3ScanMonoOr2Color { get; set; }
		[DataMember]
		public long? A3CopyMonoOr2Color { get; set; }
		[DataMember]
		public long? A3PrintMonoOr2Color { get; set; }
		[DataMember]
		public long? ScanFaxBw { get; set; }
		[DataMember]
		public long? ScanFaxColor { get; set; }
		[DataMember]
		public long? ScanFaxMonoOr2Color { get; set; }
		[DataMember]
		public long? PrintMonoOr2Color { get; set; }
		[DataMember]
		public long? CopyMonoOr2Color { get; set; }
		[DataMember]
		public long? FaxMonoOr2Color { get; set; }
		[DataMember]
		public long? ScanMonoOr2Color { get; set; }
		[DataMember]
		public long? Custom1Bw { get; set; }
		[DataMember]
		public long? Custom12Color { get; set; }
		[DataMember]
		public long? Custom1Color { get; set; }
		[DataMember]
		public long? Custom1Total { get; set; }
		[DataMember]
		public long? Custom2Bw { get; set; }
		[DataMember]
		public long? Custom22Color { get; set; }
		[DataMember]
		public long? Custom2Color { get; set; }
		[DataMember]
		public long? Custom2Total { get; set; }

		/// <summary>
		/// Non-nullable, so an unset Technology reads as 0 rather than null.
		/// </summary>
		[DataMember]
		public long Technology { get; set; }
		/// <summary>
		/// Not serialized; it is derived from Technology on every read. Returns "N/A" for any
		/// Technology value that has no entry in Identifiers.PrinterTechnology.
		/// </summary>
		[IgnoreDataMember]
		public String TechnologyText => Identifiers.PrinterTechnology.ContainsKey(Technology) ? Identifiers.PrinterTechnology[Technology] : "N/A";


		/// <summary>
		/// @see PrinterSupply
		/// </summary>
		[DataMember]
		public List<PrinterSupply> Supplies { get; set; }
		
		/// <summary>
		/// @see PrinterInputTray
		/// </summary>
		[DataMember]
		public List<PrinterInputTray> InputTrays { get; set; }

		/// <summary>
		/// @see PrinterOutputTray
		/// </summary>
		[DataMember]
		public List<PrinterOutputTray> OutputTrays { get; set; }
		
		/// <summary>
		/// @see PrinterCover
		/// </summary>
		[DataMember] public List<PrinterCover> Covers { get; set; }

		/// <summary>
		/// If one of the printer supplies/toners is low.
		/// </summary>
		[IgnoreDataMember]
		public bool SuppliesLow => Supplies.Any (s => s.DangerouslyLow);

		/// <summary>
		/// If one of the printer input trays is low.
		/// </summary>
		[IgnoreDataMember]
		public bool InputsLow => InputTrays.Any (t => t.DangerouslyLow);

		/// <summary>
		/// If one of the printers output trays is low.
		/// </summary>
		[IgnoreDataMember]
		public bool OutputsLow => OutputTrays.Any (t => t.DangerouslyLow);

		/// <summary>
		/// Is any supply level below a certain percent?
		/// </summary>
		/// <param name="percent">The percent to check they are below.</param>
		/// <returns></returns>
		public Boolean SuppliesBelow (int percent)
		{
			// An empty Supplies list gives false. Enumerable.Any throws ArgumentNullException if
			// Supplies is null. That can happen after deserialization when the member is absent,
			// because DataContractSerializer does not run constructors. Each Level is passed to
			// the InBetween helper with bounds 0 and percent; the two flags pass its bound
			// options.
			return Supplies.Any (s => s.Level.InBetween (0, percent, true, false));
		}

		/// <summary>
		/// Is any input tray percent below a certain percent?
		/// </summary>
		/// <param name="percent"></param>
		/// <returns></returns>
		public Boolean InputsBelow (int percent)
		{
			// Same rules as SuppliesBelow, applied to CurrentCapacityPercent. An empty InputTrays
			// list gives false, and a null InputTrays list throws.
			return InputTrays.Any (s => s.CurrentCapacityPercent.InBetween (0, percent, true, false));
		}

		/// <summary>
		/// Builds a record from ids alone, so Discovery stays null. Code that reads Discovery needs
		/// a record built by the constructor that takes the DiscoveredPrinter.
		/// </summary>
		public PrinterPollResult (long? plId, long? discoveredPrinterId)
		{
			// PollId has no [DataMember], so it is not carried through serialization, while
			// DiscoveryId is.
			PollId = plId;
			// DiscoveryId has a private setter, so only the constructors and the serializer set
			// it.
			DiscoveryId = discoveredPrinterId;

			// Initialize lists
			Supplies = new List<PrinterSupply> ();
			InputTrays = new List<PrinterInputTray> ();
			OutputTrays = new List<PrinterOutputTray>();
			// Alerts is not initialized here and stays null until something assigns it.
			Covers = new List<PrinterCover> ();
		}

		/// <summary>
		/// poll and discovery must be non-null, since both are dereferenced.
		/// </summary>
		public PrinterPollResult (Poll poll, DiscoveredPrinter discovery)
		{
			PollId = poll.Id;
			// DiscoveryId holds the value of discovery.Id taken at this moment. Discovery and
			// DiscoveryId both have private setters, so this constructor is where they are paired.
			DiscoveryId = discovery.Id;
			this.Discovery = discovery;

			// Initialize lists
			Supplies = new List<PrinterSupply> ();
			InputTrays = new List<PrinterInputTray> ();
			OutputTrays = new List<PrinterOutputTray>();
			Covers = new List<PrinterCover> ();
		}

		/// <summary>
		/// Chains to the poll/discovery constructor first, so Id stays unset and Alerts stays null.
		/// Supplies, InputTrays, OutputTrays and Covers start empty rather than being copied from
		/// src. Only the members assigned in CopyMeters carry over; PrintBwImpressions, the PrintColorLevel
		/// meters, PrintImpressionsTotal and every member from PageCount through Custom2Total keep
		/// their defaults. src, poll and discovery must all be non-null, since each is
		/// dereferenced.
		/// </summary>
		public PrinterPollResult (Poll poll, DiscoveredPrinter discovery, PrinterPollResult src)
			: this (poll, discovery)
		{
			CopyMeters (src);
		}

		/// <summary>
		/// A new result of one poll of one printer; lists start empty, Alerts stays null.
		/// </summary>
		public PrinterPollResult (long pollId, long discoveredPrinterId, IPAddress ipAddress, string community)
			: this (pollId, discoveredPrinterId)
		{
			IpAddress = ipAddress;
			Community = community;
		}

		/// <summary>
		/// Stands in for a failed poll: carries over every value of last (meters, toners, identity, MAC,
		/// supplies, trays, covers, alerts and MeterTime, which so keeps the time of the reading) under the
		/// new poll and discovery ids, address and community. Id stays unset; the lists are copied.
		/// </summary>
		public PrinterPollResult (long pollId, long discoveredPrinterId, IPAddress ipAddress, string community, PrinterPollResult last)
			: this (pollId, discoveredPrinterId, ipAddress, community)
		{
			CopyMeters (last);
			MacAddress = last.MacAddress;
			SysObjectId = last.SysObjectId;
			PrinterKey = last.PrinterKey;
			PrintBwImpressions = last.PrintBwImpressions;
			PrintColorLevel1 = last.PrintColorLevel1;
			PrintColorLevel2 = last.PrintColorLevel2;
			PrintColorLevel3 = last.PrintColorLevel3;
			PrintImpressionsTotal = last.PrintImpressionsTotal;
			PageCount = last.PageCount;
			PowerOnCount = last.PowerOnCount;
			SysUptime = last.SysUptime;
			DeviceStatus = last.DeviceStatus;
			PrinterStatus = last.PrinterStatus;
			A3FaxBw = last.A3FaxBw;
			A3FaxColor = last.A3FaxColor;
			A3FaxMonoOr2Color = last.A3FaxMonoOr2Color;
			A3ScanBw = last.A3ScanBw;
			A3ScanColor = last.A3ScanColor;
			A3ScanMonoOr2Color = last.A3ScanMonoOr2Color;
			A3CopyMonoOr2Color = last.A3CopyMonoOr2Color;
			A3PrintMonoOr2Color = last.A3PrintMonoOr2Color;
			ScanFaxBw = last.ScanFaxBw;
			ScanFaxColor = last.ScanFaxColor;
			ScanFaxMonoOr2Color = last.ScanFaxMonoOr2Color;
			PrintMonoOr2Color = last.PrintMonoOr2Color;
			CopyMonoOr2Color = last.CopyMonoOr2Color;
			FaxMonoOr2Color = last.FaxMonoOr2Color;
			ScanMonoOr2Color = last.ScanMonoOr2Color;
			Custom1Bw = last.Custom1Bw;
			Custom12Color = last.Custom12Color;
			Custom1Color = last.Custom1Color;
			Custom1Total = last.Custom1Total;
			Custom2Bw = last.Custom2Bw;
			Custom22Color = last.Custom22Color;
			Custom2Color = last.Custom2Color;
			Custom2Total = last.Custom2Total;
			SetSupplies (last.Supplies ?? new List<PrinterSupply> ());
			SetInputTrays (last.InputTrays ?? new List<PrinterInputTray> ());
			SetOutputTrays (last.OutputTrays ?? new List<PrinterOutputTray> ());
			SetCovers (last.Covers ?? new List<PrinterCover> ());
			Alerts = last.Alerts == null ? null : new List<PrinterAlert> (last.Alerts);
		}

		/// <summary>
		/// The values the copying constructors share; see the constructor's remarks for what is left out.
		/// </summary>
		private void CopyMeters (PrinterPollResult src)
		{
			Name = src.Name;
			Manufacturer = src.Manufacturer;
			IsColor = src.IsColor;
			Model = src.Model;
			SerialNumber = src.SerialNumber;
			Location = src.Location;
			BwTotal = src.BwTotal;
			ColorTotal = src.ColorTotal;
			PrintTotal = src.PrintTotal;
			PrintBw = src.PrintBw;
			PrintBwTotal = src.PrintBwTotal;
			PrintColor = src.PrintColor;
			PrintColorTotal = src.PrintColorTotal;
			//  Copy
			CopyTotal = src.CopyTotal;
			CopyBw = src.CopyBw;
			CopyColor = src.CopyColor;
			//  Fax
			FaxTotal = src.FaxTotal;
			FaxBw = src.FaxBw;
			FaxColor = src.FaxColor;
			//  Scan
			ScanTotal = src.ScanTotal;
			ScanBw = src.ScanBw;
			ScanColor = src.ScanColor;
			//  Toner
			TonerLevelBlack = src.TonerLevelBlack;
			TonerLevelCyan = src.TonerLevelCyan;
			TonerLevelMagenta = src.TonerLevelMagenta;
			TonerLevelYellow = src.TonerLevelYellow;

			LifeCountA4 = src.LifeCountA4;
			DuplexTotal = src.DuplexTotal;
			DuplexBw = src.DuplexBw;
			DuplexColor = src.DuplexColor;
			A3PrintTotal = src.A3PrintTotal;
			A3PrintBw = src.A3PrintBw;
			A3PrintColor = src.A3PrintColor;
			A5Total = src.A5Total;
			A5Bw = src.A5Bw;
			A5Color = src.A5Color;
			TonerMaxCapacityBlack = src.TonerMaxCapacityBlack;
			TonerMaxCapacityCyan = src.TonerMaxCapacityCyan;
			TonerMaxCapacityMagenta = src.TonerMaxCapacityMagenta;
			TonerMaxCapacityYellow = src.TonerMaxCapacityYellow;
			TonerRemainingPagesBlack = src.TonerRemainingPagesBlack;
			TonerRemainingPagesCyan = src.TonerRemainingPagesCyan;
			TonerRemainingPagesMagenta = src.TonerRemainingPagesMagenta;
			TonerRemainingPagesYellow = src.TonerRemainingPagesYellow;

			LifeCountA3 = src.LifeCountA3;
			A3CopyTotal = src.A3CopyTotal;
			A3CopyBw = src.A3CopyBw;
			A3CopyColor = src.A3CopyColor;
			// Copying Technology keeps TechnologyText the same as for src.
			Technology = src.Technology;

			// MeterTime comes from src, so until it is reassigned it records when the earlier
			// reading was gathered, not when this poll ran.
			MeterTime = src.MeterTime;
			// The IncludedInTotals flags are copied along with the counters, so the copied totals
			// are read the same way as in src.
			A3CopyBwIncludedInTotals = src.A3CopyBwIncludedInTotals;
			A3CopyColorIncludedInTotals = src.A3CopyColorIncludedInTotals;
			A3PrintBwIncludedInTotals = src.A3PrintBwIncludedInTotals;
			A3PrintColorIncludedInTotals = src.A3PrintColorIncludedInTotals;
			FaxBwIncludedInTotals = src.FaxBwIncludedInTotals;
			FaxColorIncludedInTotals = src.FaxColorIncludedInTotals;
			ScanBwIncludedInTotals = src.ScanBwIncludedInTotals;
			ScanColorIncludedInTotals = src.ScanColorIncludedInTotals;
		}

		/// <summary>
		/// Sets and saves polled supplies.
		/// </summary>
		/// <param name="supplies"></param>
		public void SetSupplies (IEnumerable<PrinterSupply> supplies)
		{
			// Copies the items into a new list that replaces the current supplies rather than
			// adding to them. Later changes to the caller's collection do not reach this record. A
			// null argument throws ArgumentNullException from the List constructor.
			Supplies = new List<PrinterSupply> (supplies);
		}

		/// <summary>
		/// Sets and saves polled input trays.
		/// </summary>
		/// <param name="trays"></param>
		public void SetInputTrays (IEnumerable<PrinterInputTray> trays)
		{
			// Replaces the current input trays with a new list built from the given items. A null
			// argument throws ArgumentNullException.
			InputTrays = new List<PrinterInputTray> (trays);
		}

		/// <summary>
		/// Sets and saves polled covers.
		/// </summary>
		/// <param name="cover"></param>
		public void SetCovers (IEnumerable<PrinterCover> cover)
		{
			// Replaces the current covers with a new list built from the given items. A null
			// argument throws ArgumentNullException.
			Covers = new List<PrinterCover> (cover);
		}

		/// <summary>
		/// Sets and saves polled output trays.
		/// </summary>
		/// <param name="trays"></param>
		public void SetOutputTrays (IEnumerable<PrinterOutputTray> trays)
		{
			// Replaces the current output trays with a new list built from the given items. A null
			// argument throws ArgumentNullException.
			OutputTrays = new List<PrinterOutputTray> (trays);
		}

		/// <summary>
		/// Helper method that ensures some of the nullable values have some value before being saved into the DB.
		/// </summary>
		/// <returns>true if any meter has a value greater than 0</returns>
		public bool HasAnyMeterCollected ()
		{
			// Counter meters count as collected whenever they hold a value, even 0. Toner level,
			// max capacity and remaining-page readings count only when above 0. For example,
			// PrintTotal = 0 on its own returns true, but TonerLevelBlack = 0 on its own returns
			// false. BwTotal, ColorTotal, PrintBwTotal, PrintColorTotal, PrintBwImpressions, the
			// PrintColorLevel meters, PrintImpressionsTotal and the members from PageCount through
			// Custom2Total are not checked. A record holding only those returns false.
			return (PrintTotal.HasValue
			        || PrintBw.HasValue
			        || PrintColor.HasValue
			        || CopyTotal.HasValue
			        || CopyBw.HasValue
			        || CopyColor.HasValue
			        || ScanTotal.HasValue
			        || ScanBw.HasValue
			        || ScanColor.HasValue
			        || FaxTotal.HasValue
			        || FaxBw.HasValue
			        || FaxColor.HasValue
			        || (TonerLevelBlack.HasValue && TonerLevelBlack.Value > 0)
			        || (TonerLevelCyan.HasValue && TonerLevelCyan.Value > 0)
			        || (TonerLevelMagenta.HasValue && TonerLevelMagenta.Value > 0)
			        || (TonerLevelYellow.HasValue && TonerLevelYellow.Value > 0)
			        || (TonerMaxCapacityBlack.HasValue && TonerMaxCapacityBlack.Value > 0)
			        || (TonerMaxCapacityCyan.HasValue && TonerMaxCapacityCyan.Value > 0)
			        || (TonerMaxCapacityMagenta.HasValue && TonerMaxCapacityMagenta.Value > 0)
			        || (TonerMaxCapacityYellow.HasValue && TonerMaxCapacityYellow.Value > 0)
			        || (TonerRemainingPagesBlack.HasValue && TonerRemainingPagesBlack.Value > 0)
			        || (TonerRemainingPagesCyan.HasValue && TonerRemainingPagesCyan.Value > 0)
			        || (TonerRemainingPagesMagenta.HasValue && TonerRemainingPagesMagenta.Value > 0)
			        || (TonerRemainingPagesYellow.HasValue && TonerRemainingPagesYellow.Value > 0)
			        || LifeCountA4.HasValue
			        || LifeCountA3.HasValue
			        || DuplexTotal.HasValue
			        || DuplexBw.HasValue
			        || DuplexColor.HasValue
			        || A3PrintTotal.HasValue
			        || A3PrintBw.HasValue
			        || A3PrintColor.HasValue
			        || A5Total.HasValue
			        || A5Bw.HasValue
			        || A5Color.HasValue
			        || A3CopyTotal.HasValue
			        || A3CopyBw.HasValue
			        || A3CopyColor.HasValue);
		}
	}
}
