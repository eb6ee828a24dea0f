using System;
using System.Text.RegularExpressions;

namespace Agent.SnmpService.Manager
{
	public  static class StringExtensions
	{
		// string.ToASCII() = Strip characters beyond ascii(128) impl.
		public static string  ToASCII(this string s,string replace) 
		{
			// Regex matches UTF-16 code units, so one emoji yields replace twice.
			return Regex.Replace(s, @"[^\u0000-\u007F]", replace);
		}
	}
}
