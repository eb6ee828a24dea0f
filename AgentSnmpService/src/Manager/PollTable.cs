using System.Collections.Generic;
using System.Linq;
using Server.Data.PollTasks;

namespace Agent.SnmpService.Manager
{
    /// <summary>
    /// The server's poll tasks for one model, by kind: reads (from one or several OIDs), forced
    /// values and modified values.
    /// </summary>
    public class PollTable
    {
        public PollTable(IEnumerable<PollTaskDefinition> definitions)
        {
            var all = definitions.ToList();
            UserTasks = all.Where(d => d.Type == PollTaskType.ValueFromOid || d.Type == PollTaskType.ValueFromMultipleOids).ToList();
            ForceTasks = all.Where(d => d.Type == PollTaskType.ForceValue).ToList();
            ModifyValueTasks = all.Where(d => d.Type == PollTaskType.ModifyValue).ToList();
            Count = all.Count;
        }

        public List<PollTaskDefinition> UserTasks { get; }
        public List<PollTaskDefinition> ForceTasks { get; }
        public List<PollTaskDefinition> ModifyValueTasks { get; }
        public int Count { get; }
    }

    /// <summary>
    /// The poll table of a model as the location's polling configuration reads it from the server.
    /// </summary>
    public class PollTableSource : IPollTableSource
    {
        private readonly IPollingConfiguration _configuration;

        public PollTableSource(IPollingConfiguration configuration)
        {
            _configuration = configuration;
        }

        public PollTable GetPollTableFor(ModelDescriptor modelDescriptor, string agentVersion)
        {
            return new PollTable(_configuration.GetReadersFor(modelDescriptor.PrinterKey, modelDescriptor.SysObjectId.ToStringWithoutLeadingDot(), agentVersion)
                ?? new List<PollTaskDefinition>());
        }
    }
}
