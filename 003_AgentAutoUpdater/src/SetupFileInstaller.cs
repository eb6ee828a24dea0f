using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using log4net;

namespace Agent.AutoUpdater
{
    /// <summary>
    /// Starts a downloaded setup file with the quiet arguments of its setup type and does not wait
    /// for it: the setup replaces the running agent. An .msi runs through msiexec, a .sh through
    /// /bin/sh (the stand-in's setup under Mono); an archive cannot be started.
    /// </summary>
    public class SetupFileInstaller : IUpdateInstaller
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _file;
        private readonly AgentSetupType _type;

        public SetupFileInstaller(string file, AgentSetupType type)
        {
            _file = file;
            _type = type;
        }

        public Task<bool> UpdateAgent()
        {
            if (_type == AgentSetupType.Archive)
            {
                Log.Error($"{_file} is an archive, it cannot be started");
                return Task.FromResult(false);
            }

            var arguments = _type == AgentSetupType.Installer ? "/qn" : _type == AgentSetupType.ExeInstaller ? "/quiet" : "";
            var extension = Path.GetExtension(_file).ToLowerInvariant();
            var start = extension == ".msi" ? new ProcessStartInfo("msiexec", $"/i \"{_file}\" {arguments}")
                : extension == ".sh" ? new ProcessStartInfo("/bin/sh", $"\"{_file}\" {arguments}")
                : new ProcessStartInfo(_file, arguments);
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
