/*
 * Carries the outcome of one transactional poll: success flag, printer result, raw SNMP responses,
 * UTC timing, owning location and account, whether raw data may be uploaded, and any exception.
 */
using Agent.Data.CollectedData;
using Lextm.SharpSnmpLib.Messaging;
using System;
using System.Collections.Generic;

namespace Agent.SnmpService.TransactionalPolling
{
    public class TransactionalPollResult
    {
        public bool IsSuccess { get; set; }
        public PrinterPollResult PrinterPollResult { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime FinishedAt { get; set; }
        public List<ISnmpMessage> Data { get; set; }
        public Guid LocationId { get; set; }
        public Guid AccountId { get; set; }
        public bool SendMib { get; set; }
        public Exception Exception { get; set; }
    }
}
