/*
 * Carries the outcome of one transactional poll of a device: the device's serial number, MAC and
 * IP address, account and location ids, start and finish times, success flag, errors, data and a
 * Size value.
 */
using System;

namespace Agent.SnmpService.TransactionalPolling
{
    public class TransactionalPollStatsDto
    {
        public Guid Id { get; set; }
        public string SerialNumber { get; set; }
        public string MacAddress { get; set; }
        public Guid AccountId { get; set; }
        public Guid LocationId { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime FinishedAt { get; set; }
        public bool IsSuccess { get; set; }
        public string Errors { get; set; }
        public int Size { get; set; }
        public string Data { get; set; }
        public string IpAddress { get; set; }
    }
}
