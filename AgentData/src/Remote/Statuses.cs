using System;
using System.Runtime.Serialization;

namespace Agent.Data.Remote
{
	/// <summary>
	/// State of a scheduled task (discovery or polling).
	/// </summary>
	[DataContract (Name = "PeriodicalTaskStatus", Namespace = "Agent")]
	public class PeriodicalTaskStatus
	{
		[DataMember]
		public bool IsRunning { get; set; }

		/// <summary>
		/// Null when no run is scheduled.
		/// </summary>
		[DataMember]
		public DateTime? NextRunAt { get; set; }

		/// <summary>
		/// Null before the first successful run.
		/// </summary>
		[DataMember]
		public DateTime? PreviousRunAt { get; set; }

		/// <summary>
		/// Progress text while running, e.g. "37.50% - 10.0.0.5"; otherwise null.
		/// </summary>
		[DataMember]
		public string Status { get; set; }
	}

	/// <summary>
	/// State of report sending.
	/// </summary>
	[DataContract (Name = "ReportingStatus", Namespace = "Agent")]
	public class ReportingStatus
	{
		[DataMember]
		public bool IsBusy { get; set; }

		/// <summary>
		/// Null before the first report.
		/// </summary>
		[DataMember]
		public DateTime? LastReportAt { get; set; }

		/// <summary>
		/// Null when no report is scheduled.
		/// </summary>
		[DataMember]
		public DateTime? NextAt { get; set; }

		[DataMember]
		public bool PreviousReportSuccess { get; set; }

		[DataMember]
		public string PreviousReportStatus { get; set; }
	}

	/// <summary>
	/// How far the location's configuration has been loaded from the server.
	/// </summary>
	public enum ConfigurationStatus
	{
		NoLocation,
		NoConfiguration,
		OutdatedConfiguration,
		UpToDate,
	}
}
