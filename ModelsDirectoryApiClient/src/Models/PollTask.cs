/*
 * Data shape for one poll task, mostly strings, with nullable flag and argument values.
 */
namespace _valrevel.ModelsDirectory.Api.Client.Models
{
    public class PollTask
    {
        public string Type { get; set; }
        public string Meter { get; set; }
        public string Oid { get; set; }
        public string[] Oids { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        public bool? IncludeInTotals { get; set; }
        public string ForcedValue { get; set; }
        public int? Argument { get; set; }
    }
}
