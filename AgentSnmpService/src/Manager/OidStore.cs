/*
 * Holds the SNMP object identifiers the agent queries: system object id, system description,
 * printer name and model name. GetModelNameOid picks the model-name OID by manufacturer id from a
 * small table and falls back to a default.
 */
using Lextm.SharpSnmpLib;
using System.Collections.Generic;

namespace Agent.SnmpService.Manager
{
    public class OidStore
    {
        /// <summary>
        /// Keyed by manufacturer id, the number that also follows 1.3.6.1.4.1 in each OID.
        /// </summary>
        protected static readonly Dictionary<int, ObjectIdentifier> ManufacturerModelNameOids = new Dictionary<int, ObjectIdentifier>
        {
            {2699, new ObjectIdentifier("1.3.6.1.4.1.2699.1.2.1.2.1.1.3.1")},
            {1229, new ObjectIdentifier("1.3.6.1.4.1.1229.2.2.2.1.15.1")},
            {641, new ObjectIdentifier("1.3.6.1.4.1.641.2.1.2.1.2.1")}, //Lexmark
            {236, new ObjectIdentifier("1.3.6.1.4.1.236.11.5.1.1.1.1.0")}}; //Samsung


        public static readonly ObjectIdentifier DefaultModelNameOid = new ObjectIdentifier("1.3.6.1.2.1.25.3.2.1.3.1");

        public static readonly ObjectIdentifier SysObjectIdOid = new ObjectIdentifier("1.3.6.1.2.1.1.2.0");
        public static readonly ObjectIdentifier SysDescriptionOid = new ObjectIdentifier("1.3.6.1.2.1.1.1.0");

        public static readonly ObjectIdentifier PrinterNameOid = new ObjectIdentifier("1.3.6.1.2.1.43.5.1.1.16.1");
        /// <summary>
        /// For example, 641 returns its table entry, while null or an id not in the table, such as
        /// 9, returns DefaultModelNameOid.
        /// </summary>
        public static ObjectIdentifier GetModelNameOid(int? manufacturerId)
        {
            if (manufacturerId != null && ManufacturerModelNameOids.TryGetValue((int)manufacturerId, out var result))
            {
                return result;
            }

            return DefaultModelNameOid;
        }
    }
}
