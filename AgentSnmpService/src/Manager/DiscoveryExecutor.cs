/*
 * Runs SNMP discovery over the configured address pool, once per configured community, and records
 * each device that answers. RunScan times the whole run and passes the totals to the profiler.
 * DoRunScan first hides printers outside the pool, then scans the communities one after another
 * and sums their counters. The per-community RunScan splits the addresses into per-worker batches,
 * runs them as tasks, repeats each group, and calls RunDiscoveryBatch, which sends the probes,
 * resolves each responder's model and saves it. The scan writes the progress fields _ipScanned,
 * _ipCount and _currentIp, and GetStatus reads them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Agent.Data.CollectedData;
using Agent.SnmpService.Manager.Discoverer;
using Agent.SnmpService.Manager.Profiler;
using QuaroRen.Extensions;
using log4net;
using Server.Data;

namespace Agent.SnmpService.Manager
{
	public class DiscoveryExecutor : IDiscoveryExecutor
	{
		/// <summary>
		/// These are the High throughput settings. They also stay in force when the configured
		/// usage matches none of the switch cases.
		/// </summary>
		protected const int DefaultWorkerBatch = 1024;
		/// <summary>
		/// Each group of batches is scanned this many times in a row before progress moves on to
		/// the next group.
		/// </summary>
		protected const int DefaultRetryCount = 2;
		protected const int DefaultWorkerCount = 4;

		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		private readonly IDiscoveriesStorage _discoveriesStorage;
		private readonly IDiscoveryConfiguration _configuration;
		private readonly IMacAddressResolver _macAddressResolver;
		private readonly IModelDescriptorResolver _modelDescriptorResolver;
		private readonly ISnmpChannelFactory _snmpChannelFactory;
		private readonly IDiscoveryFactory _discoveryFactory;
		private readonly ModelsRegistry _modelsRegistry;
		private readonly IProfiler _profiler;
		/// <summary>
		/// Progress fields for GetStatus. _ipCount is the pool size times the community count and
		/// is set when DoRunScan starts. _ipScanned grows once per group, after that group's
		/// retries. _currentIp is the first address of the group being scanned, and it is reset to
		/// null after a full run.
		/// </summary>
		private long _ipScanned;
		private long _ipCount;
		private IPAddress _currentIp;

		public string GetStatus()
		{
			// Returns null until a scan has set a nonzero _ipCount. For example, 512 scanned out
			// of 2048 formats as "25.00% - " followed by the current address.
			return _ipCount > 0 ? string.Format("{0:0.00}% - {1}", _ipScanned / (double)_ipCount * 100, _currentIp) : null;
		}

		public DiscoveryExecutor(IDiscoveryFactory discoveryFactory, IDiscoveriesStorage discoveriesStorage
			, IDiscoveryConfiguration configuration
			, IProfiler profiler
			, IMacAddressResolver macAddressResolver
			, IModelDescriptorResolver modelDescriptorResolver
			, ISnmpChannelFactory snmpChannelFactory
			, ModelsRegistry modelsRegistry)
		{
			_discoveryFactory = discoveryFactory;
			_discoveriesStorage = discoveriesStorage;
			_configuration = configuration;
			_profiler = profiler;
			_macAddressResolver = macAddressResolver;
			_modelDescriptorResolver = modelDescriptorResolver;
			_snmpChannelFactory = snmpChannelFactory;
			_modelsRegistry = modelsRegistry;
		}

		public void RunScan(CancellationToken cancellation)
		{
			var discoveryProfiler = _profiler.Discovery;
			// The callback adds the elapsed time as a sample and logs it. The device and traffic
			// samples below are added only if DoRunScan returns normally.
			using (var timeMeasurment = new ElapsedTimeProfiler(result =>
			{
				discoveryProfiler.Time.AddSample(new TimeSpanSample(result));
				Log.Info(string.Format("Discovery took {0}", result));
			}))
			{
				var scanResult = DoRunScan(cancellation);

				discoveryProfiler.Devices.AddSample(scanResult.DeviceCount);
				discoveryProfiler.PacketsSent.AddSample(scanResult.PacketsSent);
				discoveryProfiler.PacketsReceived.AddSample(scanResult.PacketsReceived);
				discoveryProfiler.BytesSent.AddSample(scanResult.BytesSent);
				discoveryProfiler.BytesReceived.AddSample(scanResult.BytesReceived);
			}
		}

		protected DiscoveryResult DoRunScan(CancellationToken cancellation)
		{
			var communities = _configuration.GetCommunities();
			var ipPool = _configuration.GetDiscoveryIps();
			// All counters start at zero so each community's result can be added in turn. With no
			// communities the result stays all zero.
			var result = new DiscoveryResult(new NumberSample(0), new NumberSample(0), new NumberSample(0), new NumberSample(0), new NumberSample(0));
			_ipCount = ipPool.GetSize() * communities.Length;
			_ipScanned = 0;
			// This is called before any community is scanned, with the whole pool rather than the
			// filtered address list.
			_discoveriesStorage.HideOutOfRangePrinters(ipPool);
			foreach (var community in communities)
			{
				// Each community scans the full pool. A pool of 254 addresses with two communities
				// therefore gives an _ipCount of 508.
				var communityResult = RunScan(community, ipPool, cancellation);
				result = result.Add(communityResult);
			}
			_currentIp = null;
			return result;
		}

		protected DiscoveryResult RunScan(string community, DiscoveryIpPool ipPool, CancellationToken cancellation)
		{
			// One discovery object covers the whole community pass. Every printer saved in the
			// pass is saved against it, Complete is called on it in finally, and it is handed to
			// HideOldDiscoveries.
			var current = _discoveryFactory.Create();
			Sample<long> deviceCount = new NumberSample(0);
			Sample<long> packetsSent = new NumberSample(0);
			Sample<long> packetsReceived = new NumberSample(0);
			Sample<long> bytesSent = new NumberSample(0);
			Sample<long> bytesReceived = new NumberSample(0);
			// This flag is set only when the batch loop ends without an exception. It decides
			// whether old discoveries get hidden.
			var passCompleted = false;
			try
			{
				var throughputUsage = _configuration.GetThroughputUsage();
				//Default for ThroughputType is High
				var workerCount = DefaultWorkerCount;
				var packetDelay = TimeSpan.FromMilliseconds(5);
				var workerBatch = DefaultWorkerBatch;

				switch (throughputUsage)
				{
					case ThroughputUsage.Low:
						workerCount = 1;
						packetDelay = TimeSpan.FromMilliseconds(15);
						workerBatch = 256;
						break;
					case ThroughputUsage.Medium:
						workerCount = 2;
						packetDelay = TimeSpan.FromMilliseconds(10);
						workerBatch = 512;
						break;
					case ThroughputUsage.High:
						workerCount = DefaultWorkerCount;
						packetDelay = TimeSpan.FromMilliseconds(5);
						workerBatch = DefaultWorkerBatch;
						break;
				}

				Log.Info(string.Format("Discovering with {0} workers, {1} packetDelay, {2} batch size", workerCount, packetDelay, workerBatch));
				var batch = ipPool.GetAddresses().Where(ipAddress => ipAddress.GetAddressBytes().Last() != 255 && ipAddress.GetAddressBytes().Last() != 0).BatchBy(workerBatch).BatchBy(workerCount);
				foreach (var addresses in batch)
				{
					if (cancellation.IsCancellationRequested)
					{
						break;
					}
					var workersList = addresses.ToList();
					// Each retry sends the whole group again, and the counters from every retry
					// are added to the totals.
					for (var retryCount = 0; retryCount < DefaultRetryCount; retryCount++)
					{
						var stopWatch = new Stopwatch();
						stopWatch.Start();
						// The array is sized for a full group, so a short last group leaves null
						// slots. The null filters below skip them.
						var tasks = new Task<DiscoveryBatchResult>[workerCount];
						// This records where the scan is, for GetStatus.
						_currentIp = workersList[0].FirstOrDefault();
						for (var i = 0; i < workersList.Count; i++)
						{
							var list = workersList[i];
							tasks[i] = RunDiscoveryBatch(current, list.ToList(), community, packetDelay, cancellation);
						}
						try
						{
							// When cancellation is requested during the wait, WaitAll throws
							// OperationCanceledException. The empty catch below swallows it, so
							// none of that round's counts are added.
							Task.WaitAll(tasks.Where(t => t != null).ToArray(), cancellation);
							foreach (var task in tasks.Where(t => t != null))
							{
								var res = task.Result;
								if (!task.IsCanceled)
								{
									deviceCount = deviceCount.Add(new NumberSample(res.DeviceCount));
									packetsSent = packetsSent.Add(new NumberSample(res.PacketsSent));
									packetsReceived = packetsReceived.Add(new NumberSample(res.PacketsReceived));
									bytesSent = bytesSent.Add(new NumberSample(res.BytesSent));
									bytesReceived = bytesReceived.Add(new NumberSample(res.BytesReceived));
								}
							}
						}
						catch (OperationCanceledException)
						{
						}
						catch (AggregateException whole)
						{
							// Cancelled tasks are ignored. The first real failure is rethrown to
							// the outer catch, which ends this community's scan without hiding
							// old discoveries.
							foreach (var e in whole.InnerExceptions)
							{
								if (e is OperationCanceledException)
								{
									continue;
								}
								Log.Error("Whole exception", whole);
								Log.Error("Task exception", e);
								throw e;
							}
						}
						Log.Info(string.Format("Discovery cycle, retry = {0}, scan progress: {1}/{2}, took {3} ms", retryCount, _ipScanned, _ipCount, stopWatch.ElapsedMilliseconds));
					}
					// Only addresses that passed the 0/255 filter are counted, and only once per
					// group whatever the retry count.
					_ipScanned += workersList.SelectMany(x => x).Count();
				}
				Log.Info(string.Format("Discovery done at {0:u}", DateTime.Now));
				passCompleted = true;
			}
			catch (Exception e)
			{
				Log.Error("Error in discovery scan", e);
			}
			finally
			{
				// Complete runs on every path, including exceptions and cancellation.
				current.Complete();
				// Skipped on cancellation or failure because a partial pass has not revisited every
				// address.
				if (passCompleted && !cancellation.IsCancellationRequested)
				{
					_discoveriesStorage.HideOldDiscoveries(current, community, _configuration.GetCommunities());
				}
			}
			// After a failure, the counters hold only what was added before the exception.
			return new DiscoveryResult(deviceCount, packetsSent, packetsReceived, bytesSent, bytesReceived);
		}

		protected async Task<DiscoveryBatchResult> RunDiscoveryBatch(IDiscovery current,
			IList<IPAddress> ips, string community, TimeSpan packetDelay, CancellationToken cancellation)
		{
			// An empty list returns zero counts without creating a discoverer.
			if (!ips.Any())
			{
				return new DiscoveryBatchResult(0, 0, 0, 0, 0);
			}
			// A new discoverer is made for each batch. It uses SNMP version 1 on port 161 with the
			// given delay between packets.
			var discoverer = BlockingDiscoverer.Factory.Create(Lextm.SharpSnmpLib.VersionCode.V1, community, 161, packetDelay);
			var bulkDiscoveryResult = discoverer.Discover(ips, cancellation);
			var discoveries = bulkDiscoveryResult.Discoveries;
			int discoveryCount = 0;

			var executionTimer = new Stopwatch();
			executionTimer.Start();
			// Responses are handled one at a time. A failure on one address is logged and the loop
			// moves on to the next.
			foreach (var response in discoveries)
			{
				var ip = response.Ip.Address;
				// Cancellation returns the devices saved so far together with the full traffic
				// counts of the probe.
				if (cancellation.IsCancellationRequested)
				{
					return new DiscoveryBatchResult(deviceCount: discoveryCount, packetsSent: bulkDiscoveryResult.PacketsSent,
						packetsReceived: bulkDiscoveryResult.PacketsReceived, bytesSent: bulkDiscoveryResult.BytesSent,
						bytesReceived: bulkDiscoveryResult.BytesReceived);
				}

				try
				{
					var modelDescriptor = _modelDescriptorResolver.Resolve(ip, community);
					// Responders without a valid sysObjectId are logged and skipped. They are
					// neither saved nor counted.
					if (!modelDescriptor.SysObjectIdIsValid)
					{
						Log.Error(string.Format("SysObjectId is not valid: [{0}] IP:{1} modelDescriptor: {2}", modelDescriptor.SysObjectId, ip, modelDescriptor));
						continue;
					}

					try
					{
						// A failed model registration is only logged, and the printer is still
						// saved below.
						await _modelsRegistry.RegisterModel(modelDescriptor);
					}
					catch (Exception criticalError)
					{
						Log.Error(string.Format("Error registering manufacturer {0} model {1}, {2}, IP:{3} modelDescriptor: {4}", modelDescriptor.ManufacturerId, modelDescriptor.PrinterKey, modelDescriptor.ModelName, ip, modelDescriptor), criticalError);
					}
					// An existing record for the address is reused and updated. Its community is
					// overwritten with the one that just answered.
					var discoveredPrinter = _discoveriesStorage.GetPrinter(ip) ?? new DiscoveredPrinter(ipAddress: ip, community: community);
					discoveredPrinter.Community = community;
					// ReloadMac catches only SNMP and timeout errors. Any other exception it
					// raises lands in the catch below, and the printer is then not saved.
					ReloadMac(discoveredPrinter);
					discoveredPrinter.DiscoveryTime = DateTime.Now;
					discoveredPrinter.SysObjectId = modelDescriptor.SysObjectId.ToStringWithoutLeadingDot();
					discoveredPrinter.PrinterKey = modelDescriptor.PrinterKey;
					discoveredPrinter.Description = modelDescriptor.SysDescription;
					_discoveriesStorage.Save(discoveredPrinter, current);
					// Only printers that were actually saved are counted.
					discoveryCount++;
					Log.Info(string.Format("DiscoverIp found printer {0} at {1} with community {2}", discoveredPrinter.Description, ip,
						discoveredPrinter.Community));
				}
				catch (Exception ex)
				{
					Log.Error(string.Format("DiscoverIp error [Ip: {0}]", ip), ex);
				}
			}
			executionTimer.Stop();
			Log.Info(string.Format("Discovered printer save took {0:N}. Tried to discover {1} ", executionTimer.ElapsedMilliseconds, discoveries.Count));
			return new DiscoveryBatchResult(deviceCount: discoveryCount, packetsSent: bulkDiscoveryResult.PacketsSent,
				packetsReceived: bulkDiscoveryResult.PacketsReceived, bytesSent: bulkDiscoveryResult.BytesSent,
				bytesReceived: bulkDiscoveryResult.BytesReceived);
		}

		/// <summary>
		/// Reads the MAC address over SNMP. The stored MAC is replaced only when the resolver
		/// returns something other than PhysicalAddress.None, so a failed or empty read keeps the
		/// previous value.
		/// </summary>
		private void ReloadMac(DiscoveredPrinter printer)
		{
			try
			{
				Log.Info(string.Format("Reloading Mac for {0}", printer.IpAddress));
				using (var snmpChannel = _snmpChannelFactory.Create(printer.IpAddress, printer.Community))
				{
					var physicalAddress = _macAddressResolver.Resolve(snmpChannel);
					if (!physicalAddress.Equals(PhysicalAddress.None))
					{
						printer.MacAddressData = physicalAddress.GetAddressBytes();
					}
				}
				Log.Info(string.Format("Reloaded Mac for {0} is [{1}]", printer.IpAddress, printer.MacAddress));
			}
			catch (Lextm.SharpSnmpLib.SnmpException e)
			{
				Log.Error(string.Format("SnmpException IP:{0}", printer.IpAddress), e);
			}
			catch (TimeoutException e)
			{
				Log.Error(string.Format("TimeoutException IP:{0}", printer.IpAddress), e);
			}
		}

		/// <summary>
		/// Holds the totals for one or more passes. Add leaves both operands unchanged and returns
		/// a new result whose fields are the pairwise sums.
		/// </summary>
		protected class DiscoveryResult
		{
			public DiscoveryResult(Sample<long> deviceCount, Sample<long> packetsSent, Sample<long> packetsReceived, Sample<long> bytesSent, Sample<long> bytesReceived)
			{
				DeviceCount = deviceCount;
				PacketsSent = packetsSent;
				PacketsReceived = packetsReceived;
				BytesSent = bytesSent;
				BytesReceived = bytesReceived;
			}

			public Sample<long> DeviceCount { get; private set; }
			public Sample<long> PacketsSent { get; private set; }
			public Sample<long> PacketsReceived { get; private set; }
			public Sample<long> BytesSent { get; private set; }
			public Sample<long> BytesReceived { get; private set; }

			public DiscoveryResult Add(DiscoveryResult result)
			{
				var deviceCount = DeviceCount.Add(result.DeviceCount);
				var packetsSent = PacketsSent.Add(result.PacketsSent);
				var packetsReceived = PacketsReceived.Add(result.PacketsReceived);
				var bytesSent = BytesSent.Add(result.BytesSent);
				var bytesReceived = BytesReceived.Add(result.BytesReceived);
				return new DiscoveryResult(deviceCount, packetsSent, packetsReceived, bytesSent, bytesReceived);
			}
		}

		/// <summary>
		/// Holds the plain counts of one batch. RunScan turns them into samples and adds them to
		/// the community totals.
		/// </summary>
		protected class DiscoveryBatchResult
		{
			public DiscoveryBatchResult(long deviceCount, long packetsSent, long packetsReceived, long bytesSent, long bytesReceived)
			{
				DeviceCount = deviceCount;
				PacketsSent = packetsSent;
				PacketsReceived = packetsReceived;
				BytesSent = bytesSent;
				BytesReceived = bytesReceived;
			}

			public long DeviceCount { get; private set; }
			public long PacketsSent { get; private set; }
			public long PacketsReceived { get; private set; }
			public long BytesSent { get; private set; }
			public long BytesReceived { get; private set; }
		}
	}
}
