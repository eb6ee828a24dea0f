/*
 * Runs one polling pass over the visible discovered devices. DoWork refreshes the static vendor
 * map, wraps each discovery in a PrinterPolling, creates a poll, and hands the list to a
 * ThreadedTasklist whose thread count comes from the throughput setting. Each worker runs
 * RunPollingAsync, which resolves the model, fetches its poll table, queries the device by the
 * plain path, the transactional path or both, and saves a result. On failure it falls back to the
 * last stored result. Per-device timing and traffic samples go on PrinterPolling.Result and reach
 * the profiler after all workers finish, while IpScanned, IpCount and CurrentIp drive
 * GetStatusDescription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Agent.Data.CollectedData;
using Agent.Data.Remote;
using Agent.SnmpService.Manager.Polling;
using static Agent.SnmpService.Manager.Polling.PrinterSnmpQuery;
using Agent.SnmpService.Manager.Polling.Queries;
using Agent.SnmpService.Manager.Profiler;
using Agent.SnmpService.Manager.Tasks;
using log4net;
using Server.Data;

namespace Agent.SnmpService.Manager
{
	public class PollingScanner : IPollingScanner
	{
		/// <summary>
		/// Workers write this concurrently, so it holds whichever device most recently started.
		/// </summary>
		protected string CurrentIp { get; set; }
		/// <summary>
		/// A field rather than a property so Interlocked.Increment can take it by ref from parallel
		/// workers.
		/// </summary>
		protected int IpScanned;
		protected int IpCount { get; set; }
		/// <summary>
		/// Static, so it is shared by every scanner instance; DoWork replaces it before workers
		/// start and each worker reads it.
		/// </summary>
		public static Dictionary<string, string> Vendors { get; set; }

		public PollingScanner(IPollingStorage pollingStorage, IPollFactory pollFactory, IDiscoveriesStorage discoveriesStorage, IPollingConfiguration configuration, IPollTableSource pollTableSource, IProfiler profiler, IMacAddressResolver macAddressResolver, IModelDescriptorResolver modelDescriptorResolver, ISnmpChannelFactory snmpChannelFactory, ModelsRegistry modelsRegistry, string agentVersion, IEnvironmentSettings environmentSettings)
		{
			_pollingStorage = pollingStorage;
			_pollFactory = pollFactory;
			_discoveriesStorage = discoveriesStorage;
			_pollingConfiguration = configuration;
			_pollTableSource = pollTableSource;
			_profiler = profiler;
			_macAddressResolver = macAddressResolver;
			_modelDescriptorResolver = modelDescriptorResolver;
			_snmpChannelFactory = snmpChannelFactory;
			_modelsRegistry = modelsRegistry;
			_agentVersion = agentVersion;
			_environmentSettings = environmentSettings;
		}

		/// <summary>
		/// Exceptions for this device are caught inside, and Result is assigned at the end even
		/// when polling failed.
		/// </summary>
		protected async Task RunPollingAsync(IPoll poll, PrinterPolling printerPolling)
		{
			var discoveredPrinter = printerPolling.DiscoveredPrinter;

			// Each sample is replaced by its profiler callback; pollTableRetrievalTime stays a
			// NullSample if execution never reaches the poll table fetch.
			Sample<TimeSpan> time = new NullSample<TimeSpan>();
			Sample<TimeSpan> pollTableRetrievalTime = new NullSample<TimeSpan>();

			{
				// The factory shares this object, so packet and byte counts from every query it
				// builds are totalled for this device.
				var queryStats = new QueryStatistics();
				var queryFactory = new PrinterQueryFactory(queryStats);

				// Both stay zero unless the plain path runs, where oidCount becomes 1 and
				// oidTaskCount the poll table size.
				NumberSample oidCount = new NumberSample(0);
				NumberSample oidTaskCount = new NumberSample(0);
				try
				{
					using (new ElapsedTimeProfiler(span => time = new TimeSpanSample(span)))
					{
						// Counted when a device starts, so progress reports devices begun, not
						// finished.
						System.Threading.Interlocked.Increment(ref IpScanned);
						CurrentIp = discoveredPrinter.IpAddress.ToString();

						var pollResult = new PrinterPollResult(poll.Id.Value, discoveredPrinter.Id.Value, discoveredPrinter.IpAddress, discoveredPrinter.Community);
						var pollingSucceeded = false;
						var eventLog = new EventLog();
						try
						{
							pollResult.MeterTime = DateTime.Now;

							var modelDescriptor = _modelDescriptorResolver.Resolve(discoveredPrinter.IpAddress, discoveredPrinter.Community);
							// The model is registered before its poll table is requested.
							await _modelsRegistry.RegisterModel(modelDescriptor);

							PollTable pollTable;
							using (new ElapsedTimeProfiler(pollTableSpan => pollTableRetrievalTime = new TimeSpanSample(pollTableSpan)))
							{
								pollTable = _pollTableSource.GetPollTableFor(modelDescriptor, _agentVersion);
							}

							// Mode table: Use false runs the plain query and its result is kept;
							// Enable true also runs the transactional poll and sends its
							// statistics; both true keeps the transactional result. With Use true
							// and Enable false neither runs, so pollingSucceeded stays false and
							// the fallback below applies.
							if (!_pollingConfiguration.LocationConfig.UseTransactionalPollingResults)
							{
								pollResult.SysObjectId = modelDescriptor.SysObjectId.ToStringWithoutLeadingDot();
								pollResult.PrinterKey = modelDescriptor.PrinterKey;
								pollResult.Model = modelDescriptor.ModelName;

								oidCount = new NumberSample(1);
								oidTaskCount = new NumberSample(pollTable.Count);

								var pollPrinterQuery = new PollPrinterQuery(queryFactory, eventLog, pollTable, Vendors, _macAddressResolver, _snmpChannelFactory);
								pollingSucceeded = pollPrinterQuery.Update(pollResult);
							}

							if (_pollingConfiguration.LocationConfig.EnableTransactionalPolling)
							{
								var pollResultOutput = TransactionalPolling.TransactionalPoller.TryPoll(poll, discoveredPrinter, modelDescriptor, eventLog, pollTable, _snmpChannelFactory, _macAddressResolver, Vendors, _environmentSettings, _pollingConfiguration);

								// A failure to send statistics is only logged and does not change
								// the poll outcome.
								try
								{
									TransactionalPolling.TransactionalPoller.SendPollStatistics(pollResultOutput);
								}
								catch (Exception ex)
								{
									Log.Error($"Sending transactional poll result failed: {ex}", ex);
								}

								if (_pollingConfiguration.LocationConfig.UseTransactionalPollingResults)
								{
									pollingSucceeded = pollResultOutput.IsSuccess;
									pollResult = pollResultOutput.PrinterPollResult;
								}
							}

						}
						catch (Exception e)
						{
							Log.Error($"Error updating printer: {e}", e);
							pollingSucceeded = false;
						}

						// After a failure, the last stored result for this IP and MAC is copied
						// into a new result with an error event; with no earlier result nothing is
						// saved.
						if (!pollingSucceeded)
						{
							Log.Info($"Polling {discoveredPrinter.IpAddress} with community '{discoveredPrinter.Community}' has failed");

							var lastPolledResult = _pollingStorage.GetLastPolled(discoveredPrinter.IpAddress, discoveredPrinter.MacAddressData);
							if (lastPolledResult != null)
							{
								pollResult = new PrinterPollResult(poll.Id.Value, discoveredPrinter.Id.Value, discoveredPrinter.IpAddress, discoveredPrinter.Community, lastPolledResult);
								eventLog.AddEvent(new MeterEvent
								{
									Type = "Polling",
									Status = MeterStatus.Error,
									Oid = null,
									Name = "Polling error",
									Details = "Polling did not succeed"
								});
							}
							else
							{
								pollResult = null;
							}
							
						}

						if (pollResult != null)
						{
							_pollingStorage.Save(poll, pollResult, eventLog.GetUserEvents());
							Log.Info($"Polling {discoveredPrinter.IpAddress} with community '{discoveredPrinter.Community}' succeeded");
						}
					}
				}
				catch (Exception e)
				{
					// Catches failures outside the inner try, such as the storage save; Result is
					// still recorded below.
					Log.Error("Error updating printer", e);
				}

				// The oidCount sample is passed as the OidRequests argument.
				printerPolling.Result = new PrinterPolling.PrinterPollingResult(
						time,
						pollTableRetrievalTime,
						new NumberSample(queryStats.PacketsSent),
						new NumberSample(queryStats.PacketsReceived),
						new NumberSample(queryStats.BytesSent),
						new NumberSample(queryStats.BytesReceived),
						oidCount,
						oidTaskCount
					);
			}
		}

		/// <summary>
		/// Cancellation is logged and rethrown without cancelling the poll; any other error cancels
		/// the poll. Complete is called only after every worker has finished and profiling has run.
		/// </summary>
		public void DoWork(System.Threading.CancellationToken token)
		{
			Log.Info("poll started");
			IPoll poll = null;
			Sample<long> oidRequests = new NumberSample(0);

			using (new ElapsedTimeProfiler(result => _profiler.Polling.Time.AddSample(new TimeSpanSample(result))))
			{
				try
				{
					Vendors = _pollingConfiguration.GetVendors();

					var printersPolling = _discoveriesStorage.GetVisibleDiscoveries().Select(printer => new PrinterPolling(printer)).ToList();

					IpCount = printersPolling.Count;
					// Counters reset before workers start so progress restarts at 0% for each
					// pass.
					IpScanned = 0;
					CurrentIp = null;

					_profiler.Polling.Devices.AddSample(new NumberSample(printersPolling.Count));
					Log.Info($"Polling {printersPolling.Count} network devices");
					poll = _pollFactory.CreatePoll();

					var taskList = new Tasklist
					{
						WorkObjects = printersPolling,
						OnItemArrived = (o) => RunPollingAsync(poll, (PrinterPolling)o)
					};

					var threadedTasksList = GetThreadedTasksList();
					threadedTasksList.RunWork(taskList);
					// Blocks until the workers finish, so profiling and Complete see every Result
					// that was set.
					threadedTasksList.WaitUntilDone(token);

					// Profiling errors only warn, so they cannot cancel an otherwise completed
					// poll.
					TryAddProfilingData(printersPolling, ref oidRequests);

					Log.Info("poll complete");
					poll.Complete();
				}
				catch (OperationCanceledException)
				{
					Log.Info("Polling task cancellation requested");
					throw;
				}
				catch (Exception e)
				{
					Log.Error("Error in polling", e);
					poll?.Cancel();
				}
			}

			// Not reached on cancellation because that exception is rethrown; after other errors
			// the sample may still be zero.
			_profiler.Polling.OidRequests.AddSample(oidRequests);
		}

		private ThreadedTasklist GetThreadedTasksList()
		{
			int numThreads;

			// Fast uses 4 threads, Hard 10 and NonStop 20; any other value falls back to 10.
			switch (_pollingConfiguration.GetThroughputUsage())
			{
				case ThroughputUsage.Fast:
					numThreads = 4;
					break;
				case ThroughputUsage.Hard:
					numThreads = 10;
					break;
				case ThroughputUsage.NonStop:
					numThreads = 20;
					break;
				default:
					numThreads = 10;
					break;
			}

			Log.Debug($"Polling with {numThreads} threads");

			return new ThreadedTasklist
			{
				NumThreads = numThreads
			};
		}

		private void TryAddProfilingData(IEnumerable<PrinterPolling> printersPolling, ref Sample<long> oidRequests)
		{
			try
			{
				AddProfilingData(printersPolling, ref oidRequests);
			}
			catch (Exception e)
			{
				Log.Warn($"Unable to add profiling data", e);
			}
		}

		private void AddProfilingData(IEnumerable<PrinterPolling> printersPolling, ref Sample<long> oidRequests)
		{
			// Devices whose Result was never set are skipped.
			foreach (var printerPolling in printersPolling.Where(printerPolling => printerPolling.Result != null))
			{
				_profiler.Polling.TimePerDevice.AddSample(printerPolling.Result.Time);
				_profiler.Polling.CachedPollTableRetrievalTime.AddSample(printerPolling.Result.PollTableRetrievalTime);
				_profiler.Polling.PacketsSentPerDevice.AddSample(printerPolling.Result.PacketsSent);
				_profiler.Polling.PacketsReceivedPerDevice.AddSample(printerPolling.Result.PacketsReceived);
				_profiler.Polling.BytesSentPerDevice.AddSample(printerPolling.Result.BytesSent);
				_profiler.Polling.BytesReceivedPerDevice.AddSample(printerPolling.Result.BytesReceived);
				_profiler.Polling.OidTaskCount.AddSample(printerPolling.Result.OidTaskCount);

				// Add returns a new sample, so it is reassigned; ref carries the running total
				// back to DoWork.
				oidRequests = oidRequests.Add(printerPolling.Result.OidRequests);
			}
		}

		public string GetStatusDescription()
		{
			// Returns null when the pass has no devices, which also avoids dividing by zero. For
			// example, 3 of 8 gives "37.50% - " followed by CurrentIp.
			if (IpCount <= 0) return null;
			return $"{((double) IpScanned / IpCount) * 100:0.00}% - {CurrentIp}";
		}

		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		private readonly string _agentVersion;
		private readonly IEnvironmentSettings _environmentSettings;
		private readonly IPollingStorage _pollingStorage;
		private readonly IPollFactory _pollFactory;
		private readonly IDiscoveriesStorage _discoveriesStorage;
		private readonly IPollingConfiguration _pollingConfiguration;
		private readonly IPollTableSource _pollTableSource;
		private readonly IProfiler _profiler;
		private readonly IMacAddressResolver _macAddressResolver;
		private readonly IModelDescriptorResolver _modelDescriptorResolver;
		private readonly ISnmpChannelFactory _snmpChannelFactory;
		private readonly ModelsRegistry _modelsRegistry;

		/// <summary>
		/// Pairs one discovery with its per-device samples; Result is null until RunPollingAsync
		/// assigns it.
		/// </summary>
		public class PrinterPolling
		{
			public PrinterPolling(DiscoveredPrinter discoveredPrinter)
			{
				DiscoveredPrinter = discoveredPrinter;
			}

			public DiscoveredPrinter DiscoveredPrinter { get; }

			public PrinterPollingResult Result { get; set; }

			public class PrinterPollingResult
			{
				public PrinterPollingResult(Sample<TimeSpan> time, Sample<TimeSpan> pollTableRetrievalTime, Sample<long> packetsSent, Sample<long> packetsReceived, Sample<long> bytesSent, Sample<long> bytesReceived, Sample<long> oidRequests, Sample<long> oidTaskCount)
				{
					Time = time;
					PollTableRetrievalTime = pollTableRetrievalTime;
					PacketsSent = packetsSent;
					PacketsReceived = packetsReceived;
					BytesSent = bytesSent;
					BytesReceived = bytesReceived;
					OidRequests = oidRequests;
					OidTaskCount = oidTaskCount;
				}

				public Sample<TimeSpan> Time { get; }
				public Sample<TimeSpan> PollTableRetrievalTime { get; }
				public Sample<long> PacketsSent { get; }
				public Sample<long> PacketsReceived { get; }
				public Sample<long> BytesSent { get; }
				public Sample<long> BytesReceived { get; }
				public Sample<long> OidRequests { get; }
				public Sample<long> OidTaskCount { get; }
			}
		}
	}
}
