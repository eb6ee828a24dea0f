/*
 * Talks to the remote agent configuration service over WCF, opening a new client for every
 * operation and closing or aborting it before the call returns. Each service operation is a
 * one-line delegation into UseServiceClient, which gets an opened client from GetConnection, runs
 * the operation and maps failures. GetConnection builds its binding and endpoint fresh each time,
 * so the SSL flag supplied as a delegate is read again on every connection. No client or channel
 * state is kept between calls.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Security;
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
    public class CorrectlyClosingWcfAgentConfigServiceClient : IAgentConfigService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly Func<bool> _useSsl;

        public CorrectlyClosingWcfAgentConfigServiceClient(Func<bool> useSsl)
        {
            _useSsl = useSsl;
        }

        /// <summary>
        /// The service address comes from SystemSettings, which is given the current SSL flag.
        /// </summary>
        public EndpointAddress GetEndpointAddress()
        {
            return new EndpointAddress(SystemSettings.GetConfigServiceUri(_useSsl()));
        }

        protected BasicHttpBinding CreateBinding()
        {
            var binding = new BasicHttpBinding();

            // With SSL the binding uses transport security with no client or proxy credentials;
            // without it, no security at all.
            if (_useSsl())
            {
                Log.Info("Using secure HTTPS connection");
                binding.Security = new BasicHttpSecurity
                {
                    Mode = BasicHttpSecurityMode.Transport,
                    Transport = new HttpTransportSecurity
                    {
                        ClientCredentialType = HttpClientCredentialType.None,
                        ProxyCredentialType = HttpProxyCredentialType.None,
                        Realm = ""
                    },
                    Message = new BasicHttpMessageSecurity
                    {
                        ClientCredentialType = BasicHttpMessageCredentialType.UserName,
                        AlgorithmSuite = SecurityAlgorithmSuite.Default
                    }
                };
            }
            else
            {
                Log.Info("Using unsecure HTTP connection");
                binding.Security = new BasicHttpSecurity { Mode = BasicHttpSecurityMode.None };
            }

            // Requests go through the system's default web proxy.
            binding.UseDefaultWebProxy = true;

            // Max array length for batch upload and larger object complexity
            const int MAX_ITEMS_IN_ARRAY = int.MaxValue;
            // Nesting depth stays at 32, while the string, array, per-read and name-table limits
            // are lifted to int.MaxValue.
            binding.ReaderQuotas.MaxDepth = 32;
            binding.ReaderQuotas.MaxStringContentLength = MAX_ITEMS_IN_ARRAY;
            binding.ReaderQuotas.MaxArrayLength = MAX_ITEMS_IN_ARRAY;
            binding.ReaderQuotas.MaxBytesPerRead = MAX_ITEMS_IN_ARRAY;
            binding.ReaderQuotas.MaxNameTableCharCount = MAX_ITEMS_IN_ARRAY;

            // Received message and buffer sizes are lifted to int.MaxValue too, so large responses
            // are not rejected by size.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;

            // Sending gets five minutes, while opening and receiving each get one minute.
            binding.SendTimeout = TimeSpan.FromMinutes(5);
            binding.OpenTimeout = TimeSpan.FromMinutes(1);
            binding.ReceiveTimeout = TimeSpan.FromMinutes(1);

            return binding;
        }

        private AgentConfigServiceClient GetConnection()
        {
            // Declared outside the try so the catch can abort a client that was created but failed
            // to open.
            AgentConfigServiceClient configServiceClient = null;
            try
            {
                configServiceClient =
                    new AgentConfigServiceClient(CreateBinding(), GetEndpointAddress());
                configServiceClient.Endpoint.SetMaxItemsInObjectGraph(int.MaxValue);
                // The client is opened here, before the caller's operation runs, so connection
                // errors surface from GetConnection.
                configServiceClient.Open();
                return configServiceClient;
            }
            catch (Exception e)
            {
                // When Open fails, the client is aborted and the caller's client variable is still
                // null. An EndpointNotFoundException from here is therefore wrapped without the
                // endpoint address.
                configServiceClient?.Abort();
                Log.Error("Error connecting to valrevel web service", e);
                throw;
            }
        }

        public LocationDto GetLocationSettings(Guid location)
        {
            return UseServiceClient(client => client.GetLocationSettings(location));
        }

        public void UploadLocationDtoReport(Guid location, Report report)
        {
            UseServiceClient(c => c.UploadLocationDtoReport(location, report));
        }

        [Obsolete]
        public void UploadLocationPrinterModels(System.Collections.Generic.IList<PrinterModel> discoveredPrinterModels)
        {
            UseServiceClient(c => c.UploadLocationPrinterModels(discoveredPrinterModels));
        }

        public System.Collections.Generic.List<PollTaskDefinition> GetReadersFor(string printerKey, string sysObjectId, string agentVersion, Guid? dataCollectorId)
        {
            return UseServiceClient(c => c.GetReadersFor(printerKey, sysObjectId, agentVersion, dataCollectorId));
        }

        public System.Collections.Generic.Dictionary<string, string> GetVendors()
        {
            return UseServiceClient(c => c.GetVendors());
        }

        public void AutoUpdateStarted(Guid location)
        {
            UseServiceClient(c => c.AutoUpdateStarted(location));
        }

        public void AutoUpdateFinished(Guid location)
        {
            UseServiceClient(c => c.AutoUpdateFinished(location));
        }

        /// <summary>
        /// Close runs only after the action succeeds. Any failure, including one from Close, aborts
        /// the client instead, because a faulted channel cannot be closed.
        /// EndpointNotFoundException is rethrown as CannotConnectToTheServerException; everything
        /// else is rethrown unchanged.
        /// </summary>
        private TResult UseServiceClient<TResult>(Func<IAgentConfigService, TResult> action)
        {
            AgentConfigServiceClient configServiceClient = null;
            try
            {
                configServiceClient = GetConnection();
                // The operation sees the client only through the IAgentConfigService interface.
                var r = action(configServiceClient);
                configServiceClient.Close();
                return r;
            }
            catch (EndpointNotFoundException e)
            {
                if (configServiceClient != null)
                {
                    configServiceClient.Abort();
                    // Reached when the operation itself threw after the connection opened, so the
                    // message can name the endpoint.
                    throw new CannotConnectToTheServerException($"Cannot connect to {configServiceClient.Endpoint.Address}",
                    e);
                }
                throw new CannotConnectToTheServerException(
                    e);
            }
            catch (Exception)
            {
                configServiceClient?.Abort();
                throw;
            }
        }


        /// <summary>
        /// Adapts a void operation by returning null, so void calls share the same open, close,
        /// abort and exception mapping.
        /// </summary>
        private void UseServiceClient(Action<IAgentConfigService> action)
        {
            UseServiceClient<object>(client =>
            {
                action(client);
                return null;
            });
        }

        /// <summary>
        /// Like every other operation, each upload opens its own connection; nothing is batched
        /// across calls.
        /// </summary>
        public void UploadLocationReport(Guid location, ReportData report)
        {
            UseServiceClient(client => client.UploadLocationReport(location, report));
        }
    }
}
