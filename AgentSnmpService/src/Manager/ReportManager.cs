/*
 * Implements IReportManager by handing report generation for a location, up to a given poll, to
 * the ViewerReportBuilder.
 */
using System;
using Agent.Data.CollectedData;
using Agent.SnmpService.Manager.Profiler;
using _valrevel.SnmpReportDto;

namespace Agent.SnmpService.Manager;

public sealed class ReportManager : IReportManager {
    private readonly ViewerReportBuilder _viewerReportBuilder;
    private readonly IProfiler _profiler;

    public ReportManager( ViewerReportBuilder viewerReportBuilder, IProfiler profiler ) {
        _viewerReportBuilder = viewerReportBuilder;
        _profiler            = profiler;
    }

    /// <summary>
    /// Location and end poll pass through unchanged; the result is whatever the builder returns.
    /// </summary>
    public Report GenerateDtoReportUntil( Guid locationId, Poll to ) {
        return _viewerReportBuilder.GenerateReport( locationId, to );
    }
}
