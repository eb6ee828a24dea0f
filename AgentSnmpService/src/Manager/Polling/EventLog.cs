using System.Collections.Generic;
using System.Linq;
using Agent.Data.CollectedData;
using Lextm.SharpSnmpLib;

namespace Agent.SnmpService.Manager.Polling
{
    /// <summary>
    /// The events of one printer's poll. Events of type "System" come from the standard queries
    /// and are not kept; the others (user tasks, polling errors) are kept with the result.
    /// </summary>
    public class EventLog
    {
        public const string SystemType = "System";

        private readonly List<MeterEvent> _events = new List<MeterEvent>();

        public void EventSuccess(string name, string type, ObjectIdentifier id = null, string text = null)
        {
            Add(MeterStatus.Success, name, type, id, text);
        }

        public void EventWarning(string name, string type, ObjectIdentifier id = null, string text = null)
        {
            Add(MeterStatus.Warning, name, type, id, text);
        }

        public void EventError(string name, string type, ObjectIdentifier id = null, string text = null)
        {
            Add(MeterStatus.Error, name, type, id, text);
        }

        public void AddEvent(MeterEvent meterEvent)
        {
            lock (_events) _events.Add(meterEvent);
        }

        public List<MeterEvent> GetUserEvents()
        {
            lock (_events) return _events.Where(e => e.Type != SystemType).ToList();
        }

        private void Add(MeterStatus status, string name, string type, ObjectIdentifier id, string text)
        {
            AddEvent(new MeterEvent { Type = type, Status = status, Oid = id?.ToString(), Name = name, Details = text });
        }
    }
}
