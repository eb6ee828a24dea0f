using System.Runtime.Serialization;
using Lextm.SharpSnmpLib;

namespace Agent.Data.CollectedData
{
	/// <summary>
	/// One meter value read from an OID; a value type, so a reading is never null (default has no value).
	/// </summary>
	[DataContract (Name = "MeterReadingOf{0}", Namespace = "Agent")]
	public struct MeterReading<T> where T : struct
	{
		[DataMember (Name = "Value")]
		private T? _value;

		public MeterReading (ObjectIdentifier oid, T? value)
		{
			Oid = oid?.ToString ();
			_value = value;
		}

		/// <summary>
		/// The OID the value was read from, in dotted text; null when not known.
		/// </summary>
		[DataMember]
		public string Oid { get; private set; }

		public bool HasValue => _value.HasValue;

		/// <summary>
		/// Throws InvalidOperationException when there is no value.
		/// </summary>
		public T Value => _value.Value;

		/// <summary>
		/// The value as text, or an empty string when there is none.
		/// </summary>
		public override string ToString ()
		{
			return _value.HasValue ? _value.Value.ToString () : string.Empty;
		}
	}
}
