using System;
using FrontIT.Monads;
using Lextm.SharpSnmpLib;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// GETs of single values from one device.
	/// </summary>
	public interface ISnmpChannel : IDisposable
	{
		/// <summary>
		/// None when the device has no such value; a device that does not answer throws
		/// TimeoutException.
		/// </summary>
		Maybe<Variable> Get(ObjectIdentifier oid);
	}
}
