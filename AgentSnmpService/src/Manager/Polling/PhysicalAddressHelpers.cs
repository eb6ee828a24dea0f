/*
 * Converts textual or raw physical addresses to six-byte arrays.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Lextm.SharpSnmpLib;

namespace Agent.SnmpService.Manager.Polling
{
    public static class PhysicalAddressHelpers
    {
        public static byte[] StringToPhysicalAddress(string value)
        {
            // Non-hex characters are dropped, so any separators pass; "00-1a-2B-3C-4D-5E" becomes
            // "001a2B3C4D5E", and its even-index pairs give bytes 00 1A 2B 3C 4D 5E.
            var filtered = Regex.Replace(value, @"[^0123456789abcdef]", "", RegexOptions.IgnoreCase);

            if (filtered.Length != 12)
            {
                throw new ArgumentException(value + " is not valid mac address");
            }

            return filtered
                .Select((c, i) => new { Idx = i, Str = filtered.Substring(i) })
                .Where(c => c.Idx%2 == 0)
                .Select(c => Convert.ToByte(c.Str.Substring(0, 2), 16))
                .ToArray();
        }

        public static byte[] StringToPhysicalAddress(OctetString value)
        {
            // Six raw bytes are the binary address itself; any other length is parsed as ASCII
            // text.
            if (value.GetRaw().Length != 6)
            {
                return StringToPhysicalAddress(value.ToString(Encoding.ASCII));
            }
            else
            {
                return value.GetRaw();
            }
        }
    }
}
