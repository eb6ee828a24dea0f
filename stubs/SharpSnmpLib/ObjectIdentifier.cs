// Stand-in for Lextm.SharpSnmpLib (a small working replacement written for this project).
using System;
using System.Globalization;
using System.Linq;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// An OBJECT IDENTIFIER with value equality and walk (lexicographic) order. ToString gives the
    /// dotted form with a leading dot (".1.3.6.1.2.1.1.1.0"), as the agent's ToParsableString
    /// expects; ToStringWithoutLeadingDot gives "1.3.6.1.2.1.1.1.0". Both forms parse.
    /// </summary>
    public sealed class ObjectIdentifier : ISnmpData, IEquatable<ObjectIdentifier>, IComparable<ObjectIdentifier>
    {
        private readonly uint[] _arcs;

        public ObjectIdentifier(string text) : this(Parse(text)) { }

        /// <summary>At least two arcs; the first is 0, 1 or 2, and under 0 and 1 the second is below 40.</summary>
        public ObjectIdentifier(uint[] arcs)
        {
            if (arcs == null)
                throw new ArgumentNullException(nameof(arcs));
            if (arcs.Length < 2)
                throw new ArgumentException("an object identifier needs at least two arcs", nameof(arcs));
            if (arcs[0] > 2 || (arcs[0] < 2 && arcs[1] >= 40))
                throw new ArgumentException($"{string.Join(".", arcs)} is not a valid object identifier", nameof(arcs));
            _arcs = (uint[])arcs.Clone();
        }

        private static uint[] Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            var trimmed = text.Trim();
            if (trimmed.StartsWith(".", StringComparison.Ordinal))
                trimmed = trimmed.Substring(1);
            try
            {
                return trimmed.Split('.').Select(a => uint.Parse(a, NumberStyles.None, CultureInfo.InvariantCulture)).ToArray();
            }
            catch (Exception e) when (e is FormatException || e is OverflowException)
            {
                throw new ArgumentException($"'{text}' is not a numeric object identifier", nameof(text), e);
            }
        }

        public SnmpType TypeCode => SnmpType.ObjectIdentifier;

        public uint[] ToNumerical() => (uint[])_arcs.Clone();

        public byte[] ToBytes() => Ber.Tlv(TypeCode, Ber.Oid(_arcs));

        public override string ToString() => "." + ToStringWithoutLeadingDot();

        public string ToStringWithoutLeadingDot() => string.Join(".", _arcs);

        public bool Equals(ObjectIdentifier other) => !ReferenceEquals(other, null) && _arcs.SequenceEqual(other._arcs);

        public override bool Equals(object obj) => Equals(obj as ObjectIdentifier);

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 17;
                foreach (var arc in _arcs)
                    hash = hash * 31 + (int)arc;
                return hash;
            }
        }

        public static bool operator ==(ObjectIdentifier left, ObjectIdentifier right) =>
            ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);

        public static bool operator !=(ObjectIdentifier left, ObjectIdentifier right) => !(left == right);

        /// <summary>Walk order: arc by arc, and a prefix comes before its children.</summary>
        public int CompareTo(ObjectIdentifier other)
        {
            if (ReferenceEquals(other, null))
                return 1;
            for (var i = 0; i < Math.Min(_arcs.Length, other._arcs.Length); i++)
                if (_arcs[i] != other._arcs[i])
                    return _arcs[i].CompareTo(other._arcs[i]);
            return _arcs.Length.CompareTo(other._arcs.Length);
        }
    }
}
