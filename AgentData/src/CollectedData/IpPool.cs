using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// An inclusive range of IPv4 addresses; enumerates them in order.
	/// </summary>
	public class IpPool : IEnumerable<IPAddress>
	{
		private readonly uint _first;
		private readonly uint _last;

		/// <summary>
		/// Both must be IPv4; the bounds may come in either order.
		/// </summary>
		public IpPool (IPAddress first, IPAddress last)
		{
			var a = ToNumber (first);
			var b = ToNumber (last);
			_first = Math.Min (a, b);
			_last = Math.Max (a, b);
		}

		public bool Contain (IPAddress ip)
		{
			if (ip == null || ip.AddressFamily != AddressFamily.InterNetwork)
				return false;
			var n = ToNumber (ip);
			return n >= _first && n <= _last;
		}

		/// <summary>
		/// Count of addresses, both bounds included.
		/// </summary>
		public long GetSize ()
		{
			return (long) _last - _first + 1;
		}

		public IEnumerator<IPAddress> GetEnumerator ()
		{
			for (long n = _first; n <= _last; n++)
				yield return FromNumber ((uint) n);
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}

		private static uint ToNumber (IPAddress ip)
		{
			if (ip == null)
				throw new ArgumentNullException (nameof (ip));
			if (ip.AddressFamily != AddressFamily.InterNetwork)
				throw new ArgumentException ("Only IPv4 addresses are supported: " + ip, nameof (ip));
			var b = ip.GetAddressBytes ();
			return (uint) b[0] << 24 | (uint) b[1] << 16 | (uint) b[2] << 8 | b[3];
		}

		private static IPAddress FromNumber (uint n)
		{
			return new IPAddress (new[] { (byte) (n >> 24), (byte) (n >> 16), (byte) (n >> 8), (byte) n });
		}
	}
}
