using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using log4net;

namespace Agent.AutoUpdater
{
    /// <summary>
    /// Starts a downloaded setup file quietly (/qn, the setup type AutoUpdater asks for is an .msi) and
    /// does not wait for it: the setup replaces the running agent. An .msi runs through msiexec, a .sh
    /// through /bin/sh (the stand-in's setup under Mono).
    /// </summary>
    public class SetupFileInstaller : IUpdateInstaller
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string QuietArguments = "/qn";

        private readonly string _file;

        public SetupFileInstaller(string file)
        {
            _file = file;
        }

        public Task<bool> UpdateAgent()
        {
            var extension = Path.GetExtension(_file).ToLowerInvariant();
            var start = extension == ".msi" ? new ProcessStartInfo("msiexec", $"/i \"{_file}\" {QuietArguments}")
                : extension == ".sh" ? new ProcessStartInfo("/bin/sh", $"\"{_file}\" {QuietArguments}")
                : new ProcessStartInfo(_file, QuietArguments);
            start.UseShellExecute = false;
            start.WorkingDirectory = Path.GetDirectoryName(_file);

            Log.Info($"Starting the installer: {start.FileName} {start.Arguments}");
            using (var process = Process.Start(start))
            {
                return Task.FromResult(process != null);
            }
        }
    }
}
