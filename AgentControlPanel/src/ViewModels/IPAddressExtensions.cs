/*
 * Extension methods that order IP addresses by their first four bytes, read as one unsigned
 * number. All of them share one comparer instance, and each method returns the sign test of its
 * result.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace Agent.ControlPanel.ViewModels
{
    public static class IPAddressExtensions
    {
        class IPAddressComparer : IComparer<IPAddress>
        {
            public static readonly IPAddressComparer Comparer = new IPAddressComparer();

            public int Compare(IPAddress x, IPAddress y)
            {
                // Only the first four address bytes take part in the comparison, as an unsigned
                // number in host order.
                uint xhost = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(x.GetAddressBytes(), 0));
                uint yhost = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(y.GetAddressBytes(), 0));
                return xhost.CompareTo(yhost);
            }
        }

        public static bool IsLessThan(this IPAddress ipAddress, IPAddress other)
        {
            return IPAddressComparer.Comparer.Compare(ipAddress, other) < 0;
        }

        public static bool IsLessOrEqualThan(this IPAddress ipAddress, IPAddress other)
        {
            return IPAddressComparer.Comparer.Compare(ipAddress, other) <= 0;
        }

        public static bool IsGreaterThan(this IPAddress ipAddress, IPAddress other)
        {
            return IPAddressComparer.Comparer.Compare(ipAddress, other) > 0;
        }

        public static bool IsGreaterOrEqualThan(this IPAddress ipAddress, IPAddress other)
        {
            return IPAddressComparer.Comparer.Compare(ipAddress, other) >= 0;
        }
    }
}
