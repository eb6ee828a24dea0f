using System;
using System.Runtime.Serialization;

namespace Agent.Data.Remote
{
	/// <summary>
	/// The server could not be reached (as opposed to the server refusing a request).
	/// </summary>
	[Serializable]
	public class CannotConnectToTheServerException : Exception
	{
		public CannotConnectToTheServerException (string message, Exception innerException)
			: base (message, innerException)
		{
		}

		public CannotConnectToTheServerException (Exception innerException)
			: base ("Cannot connect to the server", innerException)
		{
		}

		protected CannotConnectToTheServerException (SerializationInfo info, StreamingContext context)
			: base (info, context)
		{
		}
	}
}
