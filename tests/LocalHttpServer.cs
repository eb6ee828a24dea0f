/*
 * Runs a loopback HTTP server for tests. The constructor picks a free port, starts an HttpListener
 * on it and loops on a background task. Each request and its body text go to the handler, and the
 * status, content type and body it returns are written back. Dispose closes the listener, which
 * ends the loop.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Agent.Tests
{
    /// <summary>
    /// An HttpListener on 127.0.0.1 that answers each request with the given handler.
    /// </summary>
    public sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LocalHttpServer(Func<HttpListenerRequest, string, (int status, string contentType, string body)> handler)
        {
            Port = FreePort();
            BaseUrl = $"http://127.0.0.1:{Port}/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    // Once Dispose closes the listener, the pending wait throws and the catch ends
                    // the loop.
                    try { context = await _listener.GetContextAsync(); }
                    catch { return; }
                    var requestBody = new StreamReader(context.Request.InputStream).ReadToEnd();
                    var (status, contentType, body) = handler(context.Request, requestBody);
                    context.Response.StatusCode = status;
                    if (contentType != null) context.Response.ContentType = contentType;
                    // A null body is sent as empty, with Content-Length set to its UTF-8 byte
                    // count.
                    var bytes = Encoding.UTF8.GetBytes(body ?? "");
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
        }

        public int Port { get; }

        public string BaseUrl { get; }

        public static int FreePort()
        {
            // Port 0 lets the OS pick a free port, which is read back and then released for the
            // listener to take.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
