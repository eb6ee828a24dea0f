/*
 * Extension helpers for SharpSnmpLib object identifiers: prefix tests on the numeric arcs, and
 * conversion to text without the leading character.
 */
using System.Linq;
using Lextm.SharpSnmpLib;

namespace Agent.SnmpService.Manager.Polling
{
    public static class ObjectIdentifierExtensions
    {
        public static bool IsChildOf(this ObjectIdentifier child, ObjectIdentifier parent)
        {
            var childIdentifiers = child.ToNumerical();
            var parentIdentifiers = parent.ToNumerical();

            return (childIdentifiers.Length > parentIdentifiers.Length)
                && ( childIdentifiers.Take(parentIdentifiers.Length).SequenceEqual(parentIdentifiers) ) ;
        }

        /// <summary>
        /// Same prefix test, but it is also true when the two are equal.
        /// </summary>
        public static bool IsEqualOrChildOf(this ObjectIdentifier child, ObjectIdentifier parent)
        {
            var childIdentifiers = child.ToNumerical();
            var parentIdentifiers = parent.ToNumerical();

            return (childIdentifiers.Length >= parentIdentifiers.Length)
                && (childIdentifiers.Take(parentIdentifiers.Length).SequenceEqual(parentIdentifiers));
        }

        public static string ToParsableString(this ObjectIdentifier value)
        {
            return value.ToString().Substring(1); // jeles szimbolum ('.') eltavolitasa
        }

        public static string ToParsableStringOrNullIfEmpty(this ObjectIdentifier value)
        {
            if (!value.IsEmpty())
            {
                return value.ToParsableString();
            }

            return null;
        }

        /// <summary>
        /// IsEmpty, and so ToParsableStringOrNullIfEmpty, treats only this two-arc all-zero
        /// identifier as empty.
        /// </summary>
        static readonly ObjectIdentifier Empty = new ObjectIdentifier(new uint[2]);

        public static bool IsEmpty(this ObjectIdentifier value)
        {
            return Empty.Equals(value);
        }
    }
}
