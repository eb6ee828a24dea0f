// Stand-in for Lextm.SharpSnmpLib (a small working replacement written for this project).
using System;
using System.Collections.Generic;
using System.IO;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// The BER (X.690) subset that SNMP v1/v2c uses: one-byte tags, definite lengths in short and
    /// long form, INTEGER, unsigned application integers, OBJECT IDENTIFIER and constructed types.
    /// </summary>
    internal static class Ber
    {
        public static byte[] Tlv(SnmpType type, byte[] content) => Tlv((byte)type, content);

        public static byte[] Tlv(byte tag, byte[] content)
        {
            var stream = new MemoryStream(content.Length + 6);
            stream.WriteByte(tag);
            if (content.Length < 0x80)
            {
                stream.WriteByte((byte)content.Length);
            }
            else
            {
                var length = new List<byte>();
                for (var l = content.Length; l > 0; l >>= 8)
                    length.Insert(0, (byte)l);
                stream.WriteByte((byte)(0x80 | length.Count));
                stream.Write(length.ToArray(), 0, length.Count);
            }
            stream.Write(content, 0, content.Length);
            return stream.ToArray();
        }

        /// <summary>A constructed value (SEQUENCE or PDU) made of already encoded parts.</summary>
        public static byte[] Constructed(byte tag, IEnumerable<byte[]> parts)
        {
            var stream = new MemoryStream();
            foreach (var part in parts)
                stream.Write(part, 0, part.Length);
            return Tlv(tag, stream.ToArray());
        }

        /// <summary>Minimal two's complement, big-endian.</summary>
        public static byte[] Signed(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!(value == 0 && (bytes[0] & 0x80) == 0) && !(value == -1 && (bytes[0] & 0x80) != 0));
            return bytes.ToArray();
        }

        /// <summary>A non-negative INTEGER: minimal bytes, with a leading 0 when the top bit is set.</summary>
        public static byte[] Unsigned(ulong value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (value != 0);
            if ((bytes[0] & 0x80) != 0)
                bytes.Insert(0, 0);
            return bytes.ToArray();
        }

        public static long ToSigned(byte[] content)
        {
            if (content.Length > 8)
                throw new SnmpException($"INTEGER of {content.Length} bytes is too long");
            long value = content.Length > 0 && (content[0] & 0x80) != 0 ? -1 : 0;
            foreach (var b in content)
                value = (value << 8) | b;
            return value;
        }

        public static ulong ToUnsigned(byte[] content)
        {
            ulong value = 0;
            for (var i = 0; i < content.Length; i++)
            {
                if (i < content.Length - 8 && content[i] != 0)
                    throw new SnmpException($"unsigned INTEGER of {content.Length} bytes is too long");
                value = (value << 8) | content[i];
            }
            return value;
        }

        /// <summary>The first two arcs share one sub-identifier (40 * x + y); each sub-identifier is base 128.</summary>
        public static byte[] Oid(uint[] arcs)
        {
            var bytes = new List<byte>();
            for (var i = 1; i < arcs.Length; i++)
            {
                var sub = i == 1 ? arcs[0] * 40UL + arcs[1] : arcs[i];
                var start = bytes.Count;
                bytes.Add((byte)(sub & 0x7F));
                for (sub >>= 7; sub != 0; sub >>= 7)
                    bytes.Insert(start, (byte)(0x80 | (sub & 0x7F)));
            }
            return bytes.ToArray();
        }

        public static uint[] ToOid(byte[] content)
        {
            var arcs = new List<uint>();
            ulong sub = 0;
            for (var i = 0; i < content.Length; i++)
            {
                sub = (sub << 7) | (uint)(content[i] & 0x7F);
                if (sub > uint.MaxValue + 80UL)
                    throw new SnmpException("OBJECT IDENTIFIER sub-identifier too large");
                if ((content[i] & 0x80) != 0)
                {
                    if (i == content.Length - 1)
                        throw new SnmpException("truncated OBJECT IDENTIFIER");
                    continue;
                }
                if (arcs.Count == 0)
                {
                    var first = sub < 40 ? 0U : sub < 80 ? 1U : 2U;
                    arcs.Add(first);
                    sub -= first * 40;
                }
                if (sub > uint.MaxValue)
                    throw new SnmpException("OBJECT IDENTIFIER sub-identifier too large");
                arcs.Add((uint)sub);
                sub = 0;
            }
            return arcs.Count == 0 ? new uint[2] : arcs.ToArray();
        }

        /// <summary>Reads one TLV at pos (which moves past it) and returns its content.</summary>
        public static byte[] Read(byte[] buffer, ref int pos, int end, out byte tag)
        {
            if (pos >= end)
                throw new SnmpException("truncated BER data");
            tag = buffer[pos++];
            if ((tag & 0x1F) == 0x1F)
                throw new SnmpException("multi-byte BER tags are not used by SNMP");
            if (pos >= end)
                throw new SnmpException("truncated BER length");
            int length = buffer[pos++];
            if (length >= 0x80)
            {
                var count = length & 0x7F;
                if (count == 0 || count > 3)
                    throw new SnmpException(count == 0 ? "indefinite BER length is not allowed" : "BER length too large");
                length = 0;
                for (var i = 0; i < count; i++)
                {
                    if (pos >= end)
                        throw new SnmpException("truncated BER length");
                    length = (length << 8) | buffer[pos++];
                }
            }
            if (length > end - pos)
                throw new SnmpException("truncated BER content");
            var content = new byte[length];
            Buffer.BlockCopy(buffer, pos, content, 0, length);
            pos += length;
            return content;
        }

        public static byte[] Read(byte[] buffer, ref int pos, SnmpType expected)
        {
            var content = Read(buffer, ref pos, buffer.Length, out var tag);
            if (tag != (byte)expected)
                throw new SnmpException($"expected {expected} but found tag 0x{tag:X2}");
            return content;
        }

        public static ISnmpData Decode(byte tag, byte[] content)
        {
            switch ((SnmpType)tag)
            {
                case SnmpType.Integer32: return new Integer32(unchecked((int)ToSigned(content)));
                case SnmpType.OctetString: return new OctetString(content);
                case SnmpType.Null: return new Null();
                case SnmpType.ObjectIdentifier: return new ObjectIdentifier(ToOid(content));
                case SnmpType.IPAddress: return new IP(content);
                case SnmpType.Counter32: return new Counter32(unchecked((uint)ToUnsigned(content)));
                case SnmpType.Gauge32: return new Gauge32(unchecked((uint)ToUnsigned(content)));
                case SnmpType.TimeTicks: return new TimeTicks(unchecked((uint)ToUnsigned(content)));
                case SnmpType.Opaque: return new Opaque(content);
                case SnmpType.Counter64: return new Counter64(ToUnsigned(content));
                case SnmpType.NoSuchObject: return new NoSuchObject();
                case SnmpType.NoSuchInstance: return new NoSuchInstance();
                case SnmpType.EndOfMibView: return new EndOfMibView();
                default: throw new SnmpException($"unsupported SNMP data type, tag 0x{tag:X2}");
            }
        }
    }
}
