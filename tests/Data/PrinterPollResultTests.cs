/*
 * Checks PrinterPollResult's copy constructor. The poll id, discovery id, address and community
 * must come from its own arguments and Id must be left null. The device details, counters, meter
 * readings, meter time and supplies must carry over from the last result.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using Agent.Data.CollectedData;
using Lextm.SharpSnmpLib;
using Xunit;

namespace Agent.Tests.Data
{
	public class PrinterPollResultTests
	{
		[Fact]
		public void The_copy_constructor_carries_the_last_results_values_over_under_the_new_poll ()
		{
			var meterTime = new DateTime (2024, 3, 1, 8, 30, 0);
			var last = new PrinterPollResult (1, 7, IPAddress.Parse ("10.0.0.5"), "public")
			{
				Id = 99,
				Name = "Printer 5",
				Model = "LaserJet",
				SerialNumber = "SN123",
				IsColor = true,
				Technology = 4,
				MacAddress = new PhysicalAddress (new byte[] { 0, 0x1A, 0x2B, 0x3C, 0x4D, 0x5E }),
				SysObjectId = "1.3.6.1.4.1.11.2.3.9.1",
				PrinterKey = "hp-laserjet",
				PrintTotal = 1500,
				PrintColorLevel1 = 40,
				TonerLevelBlack = new MeterReading<int> (new ObjectIdentifier ("1.3.6.1.2.1.43.11.1.1.9.1.1"), 55),
				MeterTime = meterTime,
			};
			// Supplies are set through SetSupplies rather than the initializer, and the copy must
			// still hold this one supply.
			last.SetSupplies (new[] { new PrinterSupply { Type = 3, Level = 55, MaxCapacity = 100 } });

			var copy = new PrinterPollResult (2, 8, IPAddress.Parse ("10.0.0.6"), "private", last);

			Assert.Equal (2, copy.PollId);
			Assert.Equal (8, copy.DiscoveryId);
			Assert.Equal (IPAddress.Parse ("10.0.0.6"), copy.IpAddress);
			Assert.Equal ("private", copy.Community);
			// The last result's Id of 99 is expected not to carry over.
			Assert.Null (copy.Id);
			Assert.Equal ("Printer 5", copy.Name);
			Assert.Equal ("LaserJet", copy.Model);
			Assert.Equal ("SN123", copy.SerialNumber);
			Assert.Equal (true, copy.IsColor);
			Assert.Equal (4, copy.Technology);
			Assert.Equal (last.MacAddress, copy.MacAddress);
			Assert.Equal ("1.3.6.1.4.1.11.2.3.9.1", copy.SysObjectId);
			Assert.Equal ("hp-laserjet", copy.PrinterKey);
			Assert.Equal (1500, copy.PrintTotal);
			Assert.Equal (40, copy.PrintColorLevel1);
			Assert.Equal (55, copy.TonerLevelBlack.Value);
			// Cyan was never set on the last result, so the copy must have no value for it either.
			Assert.False (copy.TonerLevelCyan.HasValue);
			Assert.Equal (meterTime, copy.MeterTime);
			Assert.Equal (55, Assert.Single (copy.Supplies).Level);
			// The supplies must be a new collection holding the same readings, not the last
			// result's collection itself.
			Assert.NotSame (last.Supplies, copy.Supplies);
		}
	}
}
