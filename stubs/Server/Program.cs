// Stand-in for the remote server (a plain stand-in, not the real service): it hosts the agent's
// WCF config service and the plain HTTP endpoints the agent calls, answers from data files and
// keeps whatever the agent sends as files, so the agent can be tried on one machine.
//
// Usage: StandInServer [--data <folder>] [--store <folder>] [--port 8731] [--http-port 8732]
//   --data   default: the first stubs/data/server found upwards from the exe folder or the current folder
//   --store  default: /tmp/standin-server
// Binds 127.0.0.1 only. Runs until killed, or until Enter on a console.
//
// WCF (BasicHttpBinding, no security): http://127.0.0.1:{port}/AgentConfigService.svc
// Data folder (re-read on every request, so edits apply at once):
//   locations/<guid>.xml       a LocationDto (DataContractSerializer); unknown location: null
//   readers/<sysObjectId>.xml  a List<PollTaskDefinition> (DataContractSerializer), id without leading dot
//   vendors.txt                "<enterprise number> <vendor name>" a line; '#' starts a comment
//   updates/update.json        the CheckForUpdate answer; absent: 404, no update (see update.json.sample)
//   updates/files/<name>       served at GET /updates/files/<name>
// Store folder: reports/ (Report), report-data/ (ReportData), printer-models/, models/, mibwalk/,
// autoupdate.log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Xml;
using _valrevel.SnmpReportDto;
using Server.Data;
using Server.Data.Dto;
using Server.Data.PollTasks;
using Shared.Interfaces;

namespace StandInServer
{
    public static class Program
    {
        private const string Usage = "usage: StandInServer [--data <folder>] [--store <folder>] [--port 8731] [--http-port 8732]";

        public static int Main(string[] args)
        {
            string data = null, store = "/tmp/standin-server";
            int port = 8731, httpPort = 8732;
            for (var i = 0; i < args.Length; i += 2)
            {
                var value = i + 1 < args.Length ? args[i + 1] : null;
                if (value == null || !(args[i] == "--data" || args[i] == "--store" || args[i] == "--port" || args[i] == "--http-port")
                    || (args[i].EndsWith("port") && !int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out _)))
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
                switch (args[i])
                {
                    case "--data": data = value; break;
                    case "--store": store = value; break;
                    case "--port": port = int.Parse(value, CultureInfo.InvariantCulture); break;
                    default: httpPort = int.Parse(value, CultureInfo.InvariantCulture); break;
                }
            }
            data = data ?? FindDataFolder();
            if (data == null || !Directory.Exists(data))
            {
                Console.Error.WriteLine($"data folder not found: {data ?? "stubs/data/server"} (use --data)");
                return 1;
            }
            data = Path.GetFullPath(data);
            var files = new Store(Path.GetFullPath(store));

            var address = $"http://127.0.0.1:{port}/AgentConfigService.svc";
            var binding = new BasicHttpBinding(BasicHttpSecurityMode.None)
            {
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                MaxBufferPoolSize = int.MaxValue,
                HostNameComparisonMode = HostNameComparisonMode.Exact,
                ReceiveTimeout = TimeSpan.FromMinutes(5),
                SendTimeout = TimeSpan.FromMinutes(1)
            };
            binding.ReaderQuotas.MaxDepth = 32;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            var host = new ServiceHost(new ConfigService(data, files));
            host.AddServiceEndpoint(typeof(IAgentConfigService), binding, address);
            var http = new HttpEndpoints(data, files);
            try
            {
                host.Open();
                http.Start(httpPort);
            }
            catch (Exception e) when (e is CommunicationException || e is System.ComponentModel.Win32Exception || e is InvalidOperationException)
            {
                Console.Error.WriteLine($"cannot listen: {e.Message}");
                return 1;
            }
            Log($"stand-in server: WCF {address}, HTTP http://127.0.0.1:{httpPort}/, data {data}, store {files.Root}");

            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite); // no console: run until killed
            http.Stop();
            host.Close();
            return 0;
        }

        internal static void Log(string line) =>
            Console.WriteLine($"{DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture)} {line}");

        private static string FindDataFolder()
        {
            foreach (var start in new[] { AppDomain.CurrentDomain.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "stubs", "data", "server");
                    if (Directory.Exists(candidate))
                        return candidate;
                }
            return null;
        }
    }

    /// <summary>The store folder: every received thing becomes a new, time-stamped file.</summary>
    public sealed class Store
    {
        private readonly object _lock = new object();

        public Store(string root)
        {
            Root = root;
            Directory.CreateDirectory(root);
        }

        public string Root { get; }

        public string Save(string folder, string prefix, string extension, byte[] content)
        {
            var dir = Path.Combine(Root, folder);
            Directory.CreateDirectory(dir);
            var name = prefix + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture);
            lock (_lock)
            {
                var path = Path.Combine(dir, name + extension);
                for (var n = 2; File.Exists(path); n++)
                    path = Path.Combine(dir, $"{name}-{n}{extension}");
                File.WriteAllBytes(path, content);
                return path;
            }
        }

        public string SaveXml<T>(string folder, string prefix, T value)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) }))
                    new DataContractSerializer(typeof(T)).WriteObject(writer, value);
                return Save(folder, prefix, ".xml", stream.ToArray());
            }
        }

        public void AppendLine(string file, string line)
        {
            lock (_lock)
                File.AppendAllText(Path.Combine(Root, file), line + Environment.NewLine);
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple,
        MaxItemsInObjectGraph = int.MaxValue, IncludeExceptionDetailInFaults = true)]
    public sealed class ConfigService : IAgentConfigService
    {
        private readonly string _data;
        private readonly Store _store;

        public ConfigService(string data, Store store)
        {
            _data = data;
            _store = store;
        }

        public LocationDto GetLocationSettings(Guid location)
        {
            var path = Path.Combine(_data, "locations", location.ToString("D") + ".xml");
            var settings = File.Exists(path) ? Read<LocationDto>(path) : null;
            Program.Log($"GetLocationSettings {location}: {(settings == null ? "unknown location, null" : $"\"{settings.Name}\"")}");
            return settings;
        }

        public List<PollTaskDefinition> GetReadersFor(string printerKey, string sysObjectId, string agentVersion, Guid? dataCollectorId)
        {
            var id = (sysObjectId ?? string.Empty).Trim().TrimStart('.');
            var path = Path.Combine(_data, "readers", id + ".xml");
            var tasks = id.Length > 0 && id.All(c => (c >= '0' && c <= '9') || c == '.') && File.Exists(path)
                ? Read<List<PollTaskDefinition>>(path) ?? new List<PollTaskDefinition>()
                : new List<PollTaskDefinition>();
            Program.Log($"GetReadersFor {printerKey} {sysObjectId} (agent {agentVersion}, collector {dataCollectorId?.ToString() ?? "none"}): {tasks.Count} poll tasks");
            return tasks;
        }

        public Dictionary<string, string> GetVendors()
        {
            var path = Path.Combine(_data, "vendors.txt");
            var vendors = new Dictionary<string, string>();
            foreach (var line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                var text = line.Trim();
                var space = text.IndexOfAny(new[] { ' ', '\t' });
                if (text.Length > 0 && !text.StartsWith("#") && space > 0)
                    vendors[text.Substring(0, space)] = text.Substring(space + 1).Trim();
            }
            Program.Log($"GetVendors: {vendors.Count} vendors");
            return vendors;
        }

        public void UploadLocationDtoReport(Guid location, Report report)
        {
            var path = _store.SaveXml("reports", location + "-", report);
            var printers = report?.Printers ?? new List<ReportPrinter>();
            Program.Log($"UploadLocationDtoReport {location}: {printers.Count} printers, {printers.Sum(p => p.Counters?.Count ?? 0)} counters -> {path}");
        }

        public void UploadLocationReport(Guid location, ReportData report)
        {
            var path = _store.SaveXml("report-data", location + "-", report);
            Program.Log($"UploadLocationReport {location} -> {path}");
        }

        public void UploadLocationPrinterModels(IList<PrinterModel> discoveredPrinterModels)
        {
            var models = new List<PrinterModel>(discoveredPrinterModels ?? new PrinterModel[0]);
            var path = _store.SaveXml("printer-models", string.Empty, models);
            Program.Log($"UploadLocationPrinterModels: {models.Count} models -> {path}");
        }

        public void AutoUpdateStarted(Guid location) => AutoUpdate(location, "started");

        public void AutoUpdateFinished(Guid location) => AutoUpdate(location, "finished");

        private void AutoUpdate(Guid location, string what)
        {
            _store.AppendLine("autoupdate.log", $"{DateTime.Now.ToString("s", CultureInfo.InvariantCulture)} {location} auto update {what}");
            Program.Log($"AutoUpdate{char.ToUpperInvariant(what[0])}{what.Substring(1)} {location}");
        }

        private static T Read<T>(string path)
        {
            try
            {
                using (var reader = XmlReader.Create(path))
                    return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is SerializationException)
            {
                Program.Log($"cannot read {path}: {e.Message}");
                throw new FaultException($"stand-in server cannot read {Path.GetFileName(path)}: {e.Message}");
            }
        }
    }

    /// <summary>The plain HTTP endpoints: models directory, MIB walk statistics, auto update.</summary>
    public sealed class HttpEndpoints
    {
        private static readonly string[] SetupTypes = { "Archive", "Executable", "Installer", "ExeInstaller" };
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _data;
        private readonly Store _store;

        public HttpEndpoints(string data, Store store)
        {
            _data = data;
            _store = store;
        }

        public void Start(int port)
        {
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true, Name = "http" }.Start();
        }

        public void Stop() => _listener.Close();

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            Reply reply;
            try
            {
                reply = Answer(request);
            }
            catch (Exception e)
            {
                reply = new Reply(500, e.Message);
            }
            try
            {
                context.Response.StatusCode = reply.Status;
                if (reply.Body != null)
                {
                    context.Response.ContentType = reply.ContentType;
                    context.Response.ContentLength64 = reply.Body.Length;
                    context.Response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                }
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                reply.Note += $" (reply failed: {e.Message})";
            }
            Program.Log($"HTTP {request.HttpMethod} {request.Url.PathAndQuery} -> {reply.Status} {reply.Note}".TrimEnd());
        }

        private Reply Answer(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath;
            var method = request.HttpMethod;
            if (Under(path, "/models/") && (method == "PUT" || method == "POST"))
                return Keep(request, "models", path.Substring("/models/".Length));
            if (Under(path, "/mibwalk/") && method == "POST")
                return Keep(request, "mibwalk", path.Substring("/mibwalk/".Length));
            if (method == "GET" && string.Equals(path, "/updates/CheckForUpdate", StringComparison.OrdinalIgnoreCase))
                return CheckForUpdate(request.QueryString["type"], request.QueryString["id"]);
            if (method == "GET" && Under(path, "/updates/files/"))
                return ServeFile(Uri.UnescapeDataString(path.Substring("/updates/files/".Length)));
            return new Reply(404, string.Empty);
        }

        private static bool Under(string path, string prefix) => path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);

        private Reply Keep(HttpListenerRequest request, string folder, string rest)
        {
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            var name = new string(rest.Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '-' ? c : '_').ToArray()).Trim('_');
            var type = request.ContentType ?? string.Empty;
            var extension = type.Contains("json") ? ".json" : type.Contains("xml") ? ".xml" : ".txt";
            var path = _store.Save(folder, (name.Length > 0 ? name : folder) + "-", extension, body);
            return new Reply(200, $"{body.Length} bytes -> {path}");
        }

        private Reply CheckForUpdate(string type, string id)
        {
            if (!SetupTypes.Contains(type))
                return new Reply(400, $"unknown type '{type}'");
            if (id != null && !Guid.TryParse(id, out _))
                return new Reply(400, $"bad id '{id}'");
            var path = Path.Combine(_data, "updates", "update.json");
            return File.Exists(path)
                ? new Reply(200, "update offered", "application/json", File.ReadAllBytes(path))
                : new Reply(404, "no update");
        }

        private Reply ServeFile(string name)
        {
            var path = Path.Combine(_data, "updates", "files", name);
            if (name.Length == 0 || name.StartsWith(".") || name.IndexOfAny(new[] { '/', '\\' }) >= 0 || !File.Exists(path))
                return new Reply(404, "no such file");
            var content = File.ReadAllBytes(path);
            return new Reply(200, $"{content.Length} bytes", "application/octet-stream", content);
        }

        private sealed class Reply
        {
            public Reply(int status, string note, string contentType = null, byte[] body = null)
            {
                Status = status;
                Note = note;
                ContentType = contentType;
                Body = body;
            }

            public int Status { get; }
            public string Note { get; set; }
            public string ContentType { get; }
            public byte[] Body { get; }
        }
    }
}
