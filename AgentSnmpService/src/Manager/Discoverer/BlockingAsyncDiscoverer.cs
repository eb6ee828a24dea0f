using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Lextm.SharpSnmpLib;
using log4net;
using Agent.SnmpService.Manager.Profiler;

namespace Agent.SnmpService.Manager.Discoverer
{
    /// <summary>
    /// Sends one SNMP request after another, chaining each send from the previous send's callback,
    /// while a single receive chain collects replies. Discover blocks until sending ends, then
    /// waits ReceiveTimeout for late replies.
    /// </summary>
    public class BlockingAsyncDiscoverer : BlockingDiscoverer
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public class AsyncDiscovererFactory : BlockingDiscovererFactory
        {
            public override BlockingDiscoverer Create(VersionCode version, string community, int port, TimeSpan packetDelay)
            {
                return new BlockingAsyncDiscoverer(version, community, port, packetDelay);
            }
        }

        /// <summary>
        /// After the last send, Discover sleeps this long so replies to the final requests can
        /// still arrive.
        /// </summary>
        protected TimeSpan ReceiveTimeout = TimeSpan.FromMilliseconds(2500);
        /// <summary>
        /// An address picked up in SendCallback is sent RetryCount times in all; e.g. 3 gives one
        /// send plus two repeats.
        /// </summary>
        protected int RetryCount = 1;
        protected readonly VersionCode Version;
        protected readonly OctetString Community;
        protected readonly int Port;
        protected readonly TimeSpan PacketDelay;

        protected UdpClient Socket;
        protected volatile bool IsRunning = false;
        protected volatile bool SendingComplete = false;
        protected CancellationToken Cancellation;
        protected IEnumerator<IPAddress> Addresses;
        protected volatile int Retry = 0;
        protected BlockingDiscovererResult DiscoveryResult;

        protected BlockingAsyncDiscoverer(VersionCode version, string community, int port, TimeSpan packetDelay)
        {
            // Version 3 does not need a community string, but every other version does.
            if (version != VersionCode.V3 && community == null)
            {
                throw new ArgumentNullException("community");
            }
            Version = version;
            Community = new OctetString(community);
            Port = port;
            PacketDelay = packetDelay;
        }

        /// <summary>
        /// Each completed send starts the next one, so only one send is pending at a time and sends
        /// are spaced by PacketDelay. SendingComplete is set when the addresses run out, or when
        /// the run is cancelled or stopped.
        /// </summary>
        private void SendCallback(IAsyncResult result)
        {
            var state = (SnmpDiscoveryRequest)result.AsyncState;
            Log.Debug(string.Format("SendCallback ip: {0} requestId: {1}", state.Ip, state.RequestId));
            if (result.IsCompleted)
            {
                DiscoveryResult.PacketsSent++;
                while (!Cancellation.IsCancellationRequested && IsRunning)
                {
                    IPAddress ipAddress;
                    // Retry holds the repeats left for Addresses.Current. At zero, the enumerator
                    // moves to the next address.
                    if (Retry == 0)
                    {
                        if (!Addresses.MoveNext())
                        {
                            Log.Debug(string.Format("End of writing {0} ", state.Ip));
                            SendingComplete = true;
                            return;
                        }
                        ipAddress = Addresses.Current;
                        Retry = RetryCount - 1;
                    }
                    else
                    {
                        ipAddress = Addresses.Current;
                        Retry--;
                    }
                    Log.Debug(string.Format("SendCallback sleep for {0} ms", PacketDelay.TotalMilliseconds));
                    Thread.Sleep(PacketDelay);

                    // Requests go to the discoverer's port.
                    var ep = new IPEndPoint(ipAddress, Port);
                    var request = new SnmpDiscoveryRequest(ep, Version, Community);
                    try
                    {
                        _packageSendTime.Stop();
                        Profiler.Profiler.Current.Discovery.PacketSendTime.AddSample(new TimeSpanSample(_packageSendTime.Elapsed));

                        _packageSendTime.Start();

                        Log.Debug(string.Format("Sending request {0}...", ep));
                        // The new send's callback continues the chain, and the return below leaves
                        // this callback.
                        Socket.BeginSend(request.Bytes, request.Bytes.Length, ep, SendCallback, request);
                        DiscoveryResult.BytesSent += request.Bytes.Length;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(string.Format("Sending error endpoint {0}, socket {1}, this {2}", ep, Socket.GetHashCode(), GetHashCode()));
                        Log.Error("Sending error", ex);
                        Log.Debug("SendCallback sleep for 200 ms");
                        Thread.Sleep(200);
                        // A failed send waits 200 ms and loops. The same address is tried again
                        // only while retries remain; otherwise the next address is used.
                        continue;
                    }
                    return;
                }
                // Only reached on cancellation or stop. Setting the flag lets Discover leave its
                // wait loop.
                SendingComplete = true;
                Log.Debug("Cancelled");
            }
            else
            {
                Log.Debug("Write not complete!");
            }
        }

        private Stopwatch _packageSendTime;

        /// <summary>
        /// Ends one receive and records a valid reply, then starts the next receive, so one receive
        /// is pending until the run is cancelled or stopped.
        /// </summary>
        private void ReceiveCallback(IAsyncResult result)
        {
            Log.Debug("entered receiveCallback");
            IPEndPoint ep = null;
            try
            {
                if (!Cancellation.IsCancellationRequested)
                {
                    byte[] bytes = Socket.EndReceive(result, ref ep);
                    Log.Debug(string.Format("Received response from {0}", ep));
                    var response = new SnmpDiscoveryResponse(ep, bytes);
                    if (response.Valid)
                    {
                        DiscoveryResult.Discoveries.Add(response);
                        DiscoveryResult.PacketsReceived++;
                        DiscoveryResult.BytesReceived += bytes.Length;
                        Log.Debug(string.Format("Got response {0}", response.Variable));
                    }
                    else
                    {
                        Log.Warn(string.Format("Invalid response from {0}", ep));
                    }
                }
            }
            catch (SocketException e)
            {
                // 10054 (WSAECONNRESET) is not logged. On UDP, Windows reports it when an earlier
                // datagram reached a closed port.
                if (e.ErrorCode != 10054)
                {
                    Log.Debug(string.Format("Error ReceiveCallback {0} {1}", ep, e.Message));
                }
            }
            catch (ObjectDisposedException e)
            {
                // Discover closes the socket in its finally block, which ends a pending receive
                // with ObjectDisposedException.
                Log.Debug(string.Format("Error ReceiveCallback {0} {1}", ep, e.Message));
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Unexpected error ReceiveCallback {0} {1}", ep, e.Message));
                Log.Error("Unexpected Error at  ReceiveCallback", e);
            }

            // A closed socket ends the chain. A SocketException retries at once, because continue
            // skips the 200 ms pause. Other errors retry after that pause.
            while (!Cancellation.IsCancellationRequested && IsRunning)
            {
                try
                {
                    Log.Debug(string.Format("ReceiveCallback sleep for {0} ms", PacketDelay.TotalMilliseconds));
                    Thread.Sleep(PacketDelay);

                    Log.Debug("ReceiveCallback starting BeginReceive");
                    Socket.BeginReceive(ReceiveCallback, null);
                    break;
                }
                catch (ObjectDisposedException)
                {
                    Log.Error("Error: ObjectDisposedException trying to BeginReceive");
                    break;
                }
                catch (SocketException)
                {
                    Log.Error("Error: SocketException trying to BeginReceive");
                    continue;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
                Log.Debug("ReceiveCallback sleep for 200 ms");
                Thread.Sleep(200);
                Log.Debug("Go to next read...");
            }
        }

        /// <summary>
        /// One run per instance at a time. An empty address sequence, or one whose every send
        /// throws, returns an empty result at once. Cancellation leaves by
        /// OperationCanceledException. The finally block always closes the socket and clears
        /// IsRunning.
        /// </summary>
        public override BlockingDiscovererResult Discover(IEnumerable<IPAddress> addresses, CancellationToken cancellation)
        {
            if (IsRunning)
            {
                throw new NotSupportedException("already running");
            }

            IsRunning = true;
            SendingComplete = false;
            Cancellation = cancellation;
            DiscoveryResult = new BlockingDiscovererResult();
            Socket = new UdpClient(AddressFamily.InterNetwork);
            Log.Info(string.Format("Created socket {0}, this {1}", Socket.GetHashCode(), GetHashCode()));
            try
            {
                // This matches the 2500 ms default of ReceiveTimeout.
                Socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, 2500);

                Addresses = addresses.GetEnumerator();
                // Only the first send happens here; addresses whose send throws are skipped after
                // 200 ms. All later sends run from SendCallback.
                if (Addresses.MoveNext())
                {
                    var sent = false;
                    do
                    {
                        try
                        {
                            var ip = Addresses.Current;
                            var ep = new IPEndPoint(ip, Port);
                            var request = new SnmpDiscoveryRequest(ep, Version, Community);

                            // SendCallback reads this stopwatch for the send-time profile.
                            _packageSendTime = new Stopwatch();
                            _packageSendTime.Start();

                            Socket.BeginSend(request.Bytes, request.Bytes.Length, ep, SendCallback, request);
                            sent = true;
                            DiscoveryResult.BytesSent += request.Bytes.Length;
                            break;
                        }
                        catch (Exception e)
                        {
                            Log.Error("Error in first send", e);
                            Log.Debug("Discover send sleep for 200 ms");
                            Thread.Sleep(200);
                        }
                    }
                    while (Addresses.MoveNext());
                    // When every send threw, no callback follows to end the sending, and the socket
                    // was never bound to receive.
                    if (!sent)
                    {
                        SendingComplete = true;
                        return DiscoveryResult;
                    }

                    // The first send binds the socket implicitly, so receiving starts after it.
                    // Starting the receive is retried every 200 ms until it succeeds.
                    while (true)
                    {
                        try
                        {
                            Log.Debug("Discover starting first BeginReceive");
                            Socket.BeginReceive(ReceiveCallback, null);
                            break;
                        }
                        catch (Exception e)
                        {
                            Log.Error("Error in first receive", e);
                            Log.Debug("Discover receive sleep for 200 ms");
                            Thread.Sleep(200);
                        }
                    }
                }
                else
                {
                    SendingComplete = true;
                    return DiscoveryResult;
                }
                // Polled every 100 ms because the send chain signals completion only through
                // SendingComplete.
                while (!SendingComplete)
                {
                    Cancellation.ThrowIfCancellationRequested();
                    Log.Debug("Discover general sleep for 100 ms");
                    Thread.Sleep(100);
                }
                Log.Info(string.Format("Send complete, socket {0}, this {1}", Socket.GetHashCode(), GetHashCode()));
                if (!Cancellation.IsCancellationRequested)
                {
                    Log.Debug(string.Format("Discover - Wait for timeouts, sleep {0}" , ReceiveTimeout.TotalMilliseconds));
                    Thread.Sleep(ReceiveTimeout);
                }
                return DiscoveryResult;
            }
            finally
            {
                // Close errors are only logged, so IsRunning is always reset and the instance can
                // run again.
                try
                {
                    Log.Info(string.Format("Closing socket {0}, this {1}" , Socket.GetHashCode(), GetHashCode()));
                    Socket.Close();
                }
                catch (Exception e)
                {
                    Log.Error("Error closing socket", e);
                }

                IsRunning = false;
            }
        }
    }
}
