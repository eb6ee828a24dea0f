// Stand-in for the server's _valrevel.SnmpReportDto contracts (not served): the report that the
// agent builds and uploads with UploadLocationDtoReport. Written for this project.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace _valrevel.SnmpReportDto
{
    [DataContract(Namespace = "")]
    public class Report
    {
        [DataMember] public Guid LocationId { get; set; }
        [DataMember] public DateTime ReportDate { get; set; }
        [DataMember] public List<ReportPrinter> Printers { get; set; } = new List<ReportPrinter>();
    }

    [DataContract(Namespace = "")]
    public class ReportPrinter
    {
        [DataMember] public string IpAddress { get; set; }
        [DataMember] public string MacAddress { get; set; }
        [DataMember] public string SysObjectId { get; set; }
        [DataMember] public string Model { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public Dictionary<string, long> Counters { get; set; } = new Dictionary<string, long>();
    }
}
