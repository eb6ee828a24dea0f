using Agent.Data.CollectedData;
using Agent.SnmpService.Manager;
using Agent.SnmpService.Manager.Polling;
using Agent.SnmpService.Manager.Polling.Queries;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using log4net;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Agent.SnmpService.TransactionalPolling
{
    public static class TransactionalPoller
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static TransactionalPollResult TryPoll(IPoll poll,
            DiscoveredPrinter printer,
            ModelDescriptor modelDescriptor,
            EventLog events,
            PollTable pollTable,
            ISnmpChannelFactory snmpChannelFactory,
            IMacAddressResolver macAddressResolver,
            Dictionary<string, string> vendors,
            IEnvironmentSettings environmentSettings,
            IPollingConfiguration pollingConfiguration)
        {
            // Assigned up front so that the catch block always has an object to fill, even if Poll
            // itself throws before returning.
            TransactionalPollResult transactionalPollResult = new TransactionalPollResult();
            DateTime startedAt = DateTime.UtcNow;

            // An exception from the stamping lines lands in the catch, which overwrites any
            // exception Poll had already stored on the result.
            try
            {
                transactionalPollResult = Poll(poll, printer, modelDescriptor, events, pollTable,
                    vendors, macAddressResolver, snmpChannelFactory);
                DateTime finishedAt = DateTime.UtcNow;
                transactionalPollResult.StartedAt = startedAt;
                transactionalPollResult.FinishedAt = finishedAt;
                transactionalPollResult.LocationId = pollingConfiguration.LocationConfig.Identifier;
                transactionalPollResult.AccountId = environmentSettings.AccountId;
                // SendMib is true only when the IP's string form exactly matches an entry in the
                // capture list. It later decides whether the raw MIB text is uploaded.
                transactionalPollResult.SendMib = pollingConfiguration.LocationConfig.CaptureMibDeviceIps.Contains(transactionalPollResult.PrinterPollResult.IpAddress.ToString());
            }
            catch (Exception e)
            {
                transactionalPollResult.Exception = e;
                transactionalPollResult.StartedAt = startedAt;
                transactionalPollResult.FinishedAt = DateTime.UtcNow;
            }

            return transactionalPollResult;
        }

        public static TransactionalPollResult Poll(IPoll poll,
            DiscoveredPrinter printer,
            ModelDescriptor modelDescriptor,
            EventLog events,
            PollTable pollTable,
            Dictionary<string, string> vendors,
            IMacAddressResolver macAddressResolver,
            ISnmpChannelFactory snmpChannelFactory)
        {
            // These locals keep whatever was set before a failure, so a failed poll can still
            // return partial data and a partly filled printer result.
            Exception exception = null;
            PrinterPollResult printerPollResult = null;
            bool result;
            List<ISnmpMessage> dataResult = null;
            try
            {
                printerPollResult = new PrinterPollResult(poll.Id.Value, printer.Id.Value, printer.IpAddress, printer.Community);
                // MeterTime uses local time, unlike the UTC StartedAt and FinishedAt that TryPoll
                // sets.
                printerPollResult.MeterTime = DateTime.Now;
                printerPollResult.SysObjectId = modelDescriptor.SysObjectId.ToStringWithoutLeadingDot();
                printerPollResult.PrinterKey = modelDescriptor.PrinterKey;
                printerPollResult.Model = modelDescriptor.ModelName;

                FullMibSnmpQueryFactory fullMibSnmpQueryFactory = new FullMibSnmpQueryFactory();
                // Port 161 is the standard SNMP agent port.
                fullMibSnmpQueryFactory.Init(printer.IpAddress, printer.Community, 161, 32000, VersionCode.V1, 900000);

                ISnmpQuery fullMibQuery = fullMibSnmpQueryFactory.Create(printer.IpAddress, printer.Community, 161, 32000, VersionCode.V1);

                // The query's Exception is read before QueryList runs, so it holds only what the
                // query had recorded at creation. A later throw reaches the catch and replaces it.
                exception = ((FullMibSnmpQuery) fullMibQuery).Exception;
                dataResult = fullMibQuery.QueryList(new ObjectIdentifier("1.3.6.1"));

                // The factory, already initialised for this printer's address and community, is
                // reused here. Update receives the result object built above, and its bool becomes
                // IsSuccess.
                PollPrinterQuery pollPrinter = new PollPrinterQuery(fullMibSnmpQueryFactory, events, pollTable, vendors, macAddressResolver, snmpChannelFactory);
                result = pollPrinter.Update(printerPollResult);
            }
            catch (Exception e)
            {
                // IsSuccess becomes false, but printerPollResult and dataResult keep whatever was
                // assigned before the throw.
                result = false;
                exception = e;
                Log.Error($"Error updating printer from full MIB: {e}", e);
            }

            return new TransactionalPollResult
            {
                IsSuccess = result,
                PrinterPollResult = printerPollResult,
                Data = dataResult,
                Exception = exception
            };
        }

        /// <summary>
        /// Builds a text dump of the responses and posts the statistics, blocking until the post
        /// finishes. Size is the character count of that dump. For example, one response with OID
        /// 1.3.6.1.2.1.1.1.0 (17 chars) and value abc, using two-character newlines, gives 19 + 5 +
        /// 2 = 26.
        /// </summary>
        public static void SendPollStatistics(TransactionalPollResult pollResult)
        {
            // The setting is used as a plain prefix to "Mibs". If the key is absent, interpolation
            // yields an empty string, and the endpoint is just "Mibs".
            var endPoint = $"{ConfigurationManager.AppSettings["CloudMibwalkEndpoint"]}Mibs";

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                StringBuilder vendorStats = new StringBuilder();

                // Data is null when Poll failed before the walk returned, and in that case an
                // empty dump with Size 0 is sent.
                if (pollResult.Data != null)
                {
                    foreach (var data in pollResult.Data)
                    {
                        // Only the first variable of each response message is written: its OID on
                        // one line, its value on the next, then a blank separator line.
                        vendorStats.AppendLine(data.Pdu().Variables[0].Id.ToString());
                        vendorStats.AppendLine(data.Pdu().Variables[0].Data.ToString());
                        vendorStats.AppendLine();
                    }
                }

                // Result blocks until the post completes, so a failed post surfaces here as an
                // AggregateException and an error status as HttpRequestException. Size is always
                // sent, even when Data is withheld.
                client.PostAsJsonAsync(endPoint, new TransactionalPollStatsDto
                {
                    Id = Guid.NewGuid(),
                    LocationId = pollResult.LocationId,
                    AccountId = pollResult.AccountId,
                    SerialNumber = pollResult.PrinterPollResult?.SerialNumber,
                    MacAddress = pollResult.PrinterPollResult?.MacAddress.ToString(),
                    StartedAt = pollResult.StartedAt,
                    FinishedAt = pollResult.FinishedAt,
                    IsSuccess = pollResult.IsSuccess,
                    Size = vendorStats.Length,
                    Data = pollResult.SendMib ? vendorStats.ToString() : null,
                    Errors = pollResult.Exception?.ToString(),
                    IpAddress = pollResult.PrinterPollResult?.IpAddress.ToString()
                }).Result.EnsureSuccessStatusCode();
            }
        }
    }
}
