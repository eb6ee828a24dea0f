// Stand-in for Lextm.SharpSnmpLib (a small working replacement written for this project).
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>A value of a variable binding.</summary>
    public interface ISnmpData
    {
        SnmpType TypeCode { get; }

        /// <summary>The whole BER encoding (tag, length, content).</summary>
        byte[] ToBytes();
    }

    public sealed class Integer32 : ISnmpData
    {
        private readonly int _value;
        public Integer32(int value) { _value = value; }
        public SnmpType TypeCode => SnmpType.Integer32;
        public int ToInt32() => _value;
        public ErrorCode ToErrorCode() => (ErrorCode)_value;
        public byte[] ToBytes() => Ber.Tlv(TypeCode, Ber.Signed(_value));
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] _raw;

        /// <summary>The text as UTF-8 bytes.</summary>
        public OctetString(string text) : this(Encoding.UTF8.GetBytes(text ?? throw new ArgumentNullException(nameof(text)))) { }

        public OctetString(byte[] raw) { _raw = (byte[])(raw ?? throw new ArgumentNullException(nameof(raw))).Clone(); }

        public SnmpType TypeCode => SnmpType.OctetString;
        public byte[] GetRaw() => (byte[])_raw.Clone();
        public string ToString(Encoding encoding) => encoding.GetString(_raw);

        /// <summary>UTF-8 text without NUL characters and without surrounding white space.</summary>
        public string ToNormalizedString() => ToString(Encoding.UTF8).Replace("\0", string.Empty).Trim();

        public byte[] ToBytes() => Ber.Tlv(TypeCode, _raw);

        /// <summary>The UTF-8 text (trailing NULs dropped) when it is printable, else hex bytes "00 1B 78".</summary>
        public override string ToString()
        {
            var text = ToString(Encoding.UTF8).TrimEnd('\0');
            var printable = text.All(c => (c >= ' ' && c != '\u007F' && c != '\uFFFD') || c == '\r' || c == '\n' || c == '\t');
            return printable ? text : BitConverter.ToString(_raw).Replace('-', ' ');
        }
    }

    public sealed class Null : ISnmpData
    {
        public SnmpType TypeCode => SnmpType.Null;
        public byte[] ToBytes() => Ber.Tlv(TypeCode, new byte[0]);
        public override bool Equals(object obj) => obj is Null;
        public override int GetHashCode() => (int)TypeCode;
        public override string ToString() => "Null";
    }

    /// <summary>IpAddress (IPv4, four bytes).</summary>
    public sealed class IP : ISnmpData
    {
        private readonly byte[] _raw;
        public IP(IPAddress address) : this((address ?? throw new ArgumentNullException(nameof(address))).GetAddressBytes()) { }

        public IP(byte[] raw)
        {
            if (raw == null || raw.Length != 4)
                throw new ArgumentException("an IpAddress value has four bytes", nameof(raw));
            _raw = (byte[])raw.Clone();
        }

        public SnmpType TypeCode => SnmpType.IPAddress;
        public byte[] ToBytes() => Ber.Tlv(TypeCode, _raw);
        public override string ToString() => new IPAddress(_raw).ToString();
    }

    public sealed class Counter32 : ISnmpData
    {
        private readonly uint _value;
        public Counter32(uint value) { _value = value; }
        public SnmpType TypeCode => SnmpType.Counter32;
        public uint ToUInt32() => _value;
        public byte[] ToBytes() => Ber.Tlv(TypeCode, Ber.Unsigned(_value));
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    public sealed class Gauge32 : ISnmpData
    {
        private readonly uint _value;
        public Gauge32(uint value) { _value = value; }
        public SnmpType TypeCode => SnmpType.Gauge32;
        public uint ToUInt32() => _value;
        public byte[] ToBytes() => Ber.Tlv(TypeCode, Ber.Unsigned(_value));
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Hundredths of a second.</summary>
    public sealed class TimeTicks : ISnmpData
    {
        private readonly uint _value;
        public TimeTicks(uint value) { _value = value; }
        public SnmpType TypeCode => SnmpType.TimeTicks;
        public uint ToUInt32() => _value;
        public byte[] ToBytes() => Ber.Tlv(TypeCode, Ber.Unsigned(_value));
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>SNMPv2 only; decoded so that v2c walks of real devices do not fail.</summary>
    public sealed class Counter64 : ISnmpData
    {
        private readonly ulong _value;
        public Counter64(ulong value) { _value = value; }
        public SnmpType TypeCode => SnmpType.Counter64;
        public ulong ToUInt64() => _value;
        public byte[] ToBytes() => Ber.Tlv(TypeCode, Ber.Unsigned(_value));
        public override string ToString() => _value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>Opaque: kept as raw bytes.</summary>
    public sealed class Opaque : ISnmpData
    {
        private readonly byte[] _raw;
        public Opaque(byte[] raw) { _raw = (byte[])(raw ?? throw new ArgumentNullException(nameof(raw))).Clone(); }
        public SnmpType TypeCode => SnmpType.Opaque;
        public byte[] ToBytes() => Ber.Tlv(TypeCode, _raw);
        public override string ToString() => BitConverter.ToString(_raw).Replace('-', ' ');
    }

    /// <summary>v2c exception value of a GET: the object is not known.</summary>
    public sealed class NoSuchObject : ISnmpData
    {
        public SnmpType TypeCode => SnmpType.NoSuchObject;
        public byte[] ToBytes() => Ber.Tlv(TypeCode, new byte[0]);
        public override string ToString() => "NoSuchObject";
    }

    /// <summary>v2c exception value of a GET: the object is known but this instance is not.</summary>
    public sealed class NoSuchInstance : ISnmpData
    {
        public SnmpType TypeCode => SnmpType.NoSuchInstance;
        public byte[] ToBytes() => Ber.Tlv(TypeCode, new byte[0]);
        public override string ToString() => "NoSuchInstance";
    }

    /// <summary>v2c exception value of a GETNEXT/GETBULK: nothing follows.</summary>
    public sealed class EndOfMibView : ISnmpData
    {
        public SnmpType TypeCode => SnmpType.EndOfMibView;
        public byte[] ToBytes() => Ber.Tlv(TypeCode, new byte[0]);
        public override string ToString() => "EndOfMibView";
    }

    /// <summary>A variable binding: an OID and its value (Null in requests).</summary>
    public sealed class Variable
    {
        public Variable(ObjectIdentifier id) : this(id, new Null()) { }

        public Variable(uint[] id) : this(new ObjectIdentifier(id)) { }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
            Data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public ObjectIdentifier Id { get; }
        public ISnmpData Data { get; }

        internal byte[] ToBytes() => Ber.Constructed((byte)SnmpType.Sequence, new[] { Id.ToBytes(), Data.ToBytes() });

        public override string ToString() => $"{Id} = {Data.TypeCode}: {Data}";
    }
}
