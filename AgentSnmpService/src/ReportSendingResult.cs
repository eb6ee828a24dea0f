/*
 * Holds the outcome of one report-sending attempt, set once through the constructor: success flag,
 * message and date.
 */
using System;

namespace Agent.SnmpService
{
	public class ReportSendingResult
	{
		public ReportSendingResult(bool success, string message, DateTime date)
		{
			Message = message;
			Date = date;
			IsSuccess = success;
		}

		public string Message { get; private set; }
		public bool IsSuccess { get; private set; }
		public DateTime Date { get; private set; }
	}
}
