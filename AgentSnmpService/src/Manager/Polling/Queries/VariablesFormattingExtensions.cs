/*
 * Turns SNMP variable bindings into one line of text, each binding shown as its identifier with
 * type code and value, joined by a separator that defaults to a semicolon.
 */
using System.Collections.Generic;
using System.Linq;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Agent.SnmpService.Manager.Polling.Queries
{
    public static class VariablesFormattingExtensions
    {
        public static string FormatVariables(this ISnmpMessage message, string separator = ";")
        {
            // A null message, PDU or variable list yields an empty string rather than throwing.
            return string.Join(separator, message?.Pdu()?.Variables?.Select(FormatVariable).ToArray() ?? new string[0]);
        }

        public static string FormatVariables(this IEnumerable<Variable> variables, string separator = ";")
        {
            return string.Join(separator, variables.Select(FormatVariable).ToArray());
        }

        public static string FormatVariable(this Variable variable)
        {
            // Data that is missing or an SNMP Null prints only the identifier, so an unset value
            // shows no type or value.
            return variable == null
                ? "NULL"
                : variable.Data != null && !variable.Data.Equals(new Null())
                    ? $"{variable.Id} {{{variable.Data.TypeCode}}}: {variable.Data}"
                    : $"{variable.Id}";
        }
    }
}
