/*
 * Covers the IPv4 helpers and types the control panel uses for ranges. These are byte-wise address
 * comparison, the rules the IpRangeViewModel editor applies before it commits a range, and subnet
 * bounds from an address and mask. The last test covers JSON round trips and equality of
 * IpRangeRendition.
 */
using System.Net;
using Agent.ControlPanel.Observable;
using Agent.ControlPanel.Services;
using Agent.ControlPanel.ViewModels;
using Newtonsoft.Json;
using Xunit;

namespace Agent.Tests.ControlPanel
{
    public class IpRangeTests
    {
        private static IPAddress Ip(string text)
        {
            return IPAddress.Parse(text);
        }

        [Fact]
        public void Addresses_order_by_their_bytes_also_from_128_0_0_0_up()
        {
            Assert.True(Ip("10.0.0.1").IsLessThan(Ip("192.168.1.1")));
            // Comparison is unsigned and byte by byte; read as a signed 32-bit number, an address
            // whose first byte is 128 or more would be negative and would sort below this one.
            Assert.True(Ip("127.255.255.255").IsLessThan(Ip("128.0.0.0")));
            Assert.True(Ip("192.168.1.200").IsGreaterThan(Ip("192.168.1.10")));
            Assert.True(Ip("192.168.2.0").IsGreaterOrEqualThan(Ip("192.168.1.255")));
            Assert.True(Ip("10.0.0.1").IsLessOrEqualThan(Ip("10.0.0.1")));
            // Read as a signed 32-bit number the first address would be -2 and fall below the
            // second; comparing by bytes puts it above.
            Assert.False(Ip("255.255.255.254").IsLessThan(Ip("1.0.0.0")));
        }

        [Fact]
        public void A_range_is_committed_only_with_two_valid_IPv4_addresses_in_order()
        {
            Assert.True(Commit("192.168.1.1", "192.168.1.254"));
            // A range of one address is accepted, since the start may equal the end.
            Assert.True(Commit("10.0.0.5", "10.0.0.5"));
            Assert.True(Commit("100.0.0.1", "200.0.0.1"));
            Assert.False(Commit("192.168.1.254", "192.168.1.1"));
            Assert.False(Commit("127.0.0.1", "127.0.0.9"));
            Assert.False(Commit("0.0.0.0", "10.0.0.1"));
            Assert.False(Commit("10.0.0.1", "255.255.255.255"));
            Assert.False(Commit("::1", "::2"));
            Assert.False(Commit(null, "10.0.0.1"));
        }

        /// <summary>
        /// Edits a listed range; a committed edit changes the listed range.
        /// </summary>
        private static bool Commit(string from, string to)
        {
            var listed = ViewModel.Create<IpRangeViewModel>(Ip("10.1.1.1"), Ip("10.1.1.2"));
            var editor = listed.GetEditor();
            editor.From = from == null ? null : Ip(from);
            editor.To = Ip(to);
            // CommitChanges returns a nullable result, and HasValue tells whether the edit was
            // accepted.
            var committed = editor.CommitChanges(new ExtendedObservableCollection<IpRangeViewModel> { listed }).HasValue;
            // No tested start equals the listed range's start, so this shows that a commit copies
            // the edit onto the listed range and a refusal leaves it as it was.
            Assert.Equal(committed, Equals(editor.From, listed.From) && Equals(editor.To, listed.To));
            return committed;
        }

        [Fact]
        public void The_default_range_of_a_subnet_runs_from_its_first_to_its_last_host()
        {
            var subnet = IPAddressHelpers.GetSubnet(Ip("192.168.1.77"), Ip("255.255.255.0"));
            // The usable range drops the network and broadcast addresses: for .77 with a 24-bit
            // mask the subnet runs .0 to .255, so hosts run .1 to .254.
            var range = IPAddressHelpers.GetSubnetIpsRange(subnet.Item1, subnet.Item2);

            Assert.Equal(Ip("192.168.1.0"), subnet.Item1);
            Assert.Equal(Ip("192.168.1.255"), subnet.Item2);
            Assert.Equal(Ip("192.168.1.1"), range.Item1);
            Assert.Equal(Ip("192.168.1.254"), range.Item2);
        }

        [Fact]
        public void Ranges_read_from_the_server_equal_by_their_addresses()
        {
            var ranges = JsonConvert.DeserializeObject<IpRangeRendition[]>(
                "[{\"RangeFrom\":\"10.0.0.1\",\"RangeTo\":\"10.0.0.254\"}]");
            var same = new IpRangeRendition { RangeFrom = Ip("10.0.0.1"), RangeTo = Ip("10.0.0.254") };
            var swapped = new IpRangeRendition { RangeFrom = Ip("10.0.0.254"), RangeTo = Ip("10.0.0.1") };

            // The JSON strings are parsed into IPAddress values, and both equality and the hash
            // code go by those addresses.
            Assert.Equal(same, ranges[0]);
            Assert.Equal(same.GetHashCode(), ranges[0].GetHashCode());
            // Order matters: the same two addresses swapped are not equal.
            Assert.NotEqual(swapped, ranges[0]);
            // Serializing writes the addresses back as the same strings the server sends.
            Assert.Equal("{\"RangeFrom\":\"10.0.0.1\",\"RangeTo\":\"10.0.0.254\"}", JsonConvert.SerializeObject(same));
        }
    }
}
