using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Agent.AutoUpdater;
using Agent.Data.Remote;
using log4net;
using Server.Data;
using Server.Data.Dto;
using Server.Data.PollTasks;
using Shared.Interfaces;
using _valrevel.SnmpReportDto;

namespace Agent.SnmpService.Remote
{
    /// <summary>
    /// Sends reports as mail through the settings' SMTP server, the report attached as XML. Mail
    /// carries reports only; every other call belongs to the WCF client.
    /// </summary>
    public class SmtpAgentConfigServiceClient : IAgentConfigService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly AgentConnectionSettings _connectionSettings;

        public SmtpAgentConfigServiceClient(AgentConnectionSettings connectionSettings)
        {
            _connectionSettings = connectionSettings;
        }

        public void UploadLocationDtoReport(Guid location, Report report)
        {
            // Both report types take the same mail path, each serialized as its own type.
            SendReport(location, report);
        }

        public void UploadLocationReport(Guid location, ReportData report)
        {
            SendReport(location, report);
        }

        private void SendReport<TReport>(Guid location, TReport report)
        {
            var smtp = _connectionSettings.Smtp;
            // The connection settings' receiver wins. The system-wide receiver is used only when
            // that one is null.
            var receiver = _connectionSettings.EmailReportsReceiver ?? SystemSettings.EmailReportsReceiver;
            Log.Info($"Sending the report of location {location} to {receiver} through {smtp.SmtpServer}:{smtp.SmtpPort}");

            using (var content = new MemoryStream())
            {
                // The serializer is built for the static type TReport, so the XML root is that
                // type's.
                new DataContractSerializer(typeof(TReport)).WriteObject(content, report);
                // Rewound so the attachment is read from the start.
                content.Position = 0;
                // The message and client are disposed before the stream, and Send has read the
                // attachment by then.
                using (var message = new MailMessage(smtp.DefaultSender, receiver))
                using (var client = new SmtpClient(smtp.SmtpServer, smtp.SmtpPort) { EnableSsl = smtp.UseSsl })
                {
                    message.Subject = $"Printer report for location {location}";
                    message.Body = $"The printer report of location {location}, made {DateTime.Now:u}, is attached.";
                    message.BodyEncoding = Encoding.UTF8;
                    message.Attachments.Add(new Attachment(content, $"report-{location}.xml", "application/xml"));
                    // Credentials are set only when a user name is given; otherwise the mail is
                    // sent without authentication.
                    if (!string.IsNullOrEmpty(smtp.User))
                        client.Credentials = new NetworkCredential(smtp.User, smtp.Password);
                    // Send is synchronous. Nothing here catches its exceptions, so a failed
                    // delivery reaches the caller.
                    client.Send(message);
                }
            }
        }

        public LocationDto GetLocationSettings(Guid location)
        {
            // Every call other than the two report uploads always throws NotSupportedException.
            throw new NotSupportedException("Location settings cannot be read by mail");
        }

        [Obsolete]
        public void UploadLocationPrinterModels(IList<PrinterModel> discoveredPrinterModels)
        {
            throw new NotSupportedException("Printer models are not sent by mail");
        }

        public List<PollTaskDefinition> GetReadersFor(string printerKey, string sysObjectId, string agentVersion, Guid? dataCollectorId)
        {
            throw new NotSupportedException("Poll tasks cannot be read by mail");
        }

        public Dictionary<string, string> GetVendors()
        {
            throw new NotSupportedException("Vendors cannot be read by mail");
        }

        public void AutoUpdateStarted(Guid location)
        {
            throw new NotSupportedException("Update events are not sent by mail");
        }

        public void AutoUpdateFinished(Guid location)
        {
            throw new NotSupportedException("Update events are not sent by mail");
        }
    }
}
