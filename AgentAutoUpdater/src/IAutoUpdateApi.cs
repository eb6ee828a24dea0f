using System;
using System.Threading.Tasks;

namespace Agent.AutoUpdater
{
    /// <summary>
    /// Member names are sent as the type query parameter of the update check, so renaming a member
    /// changes the request.
    /// </summary>
    public enum AgentSetupType
    {
        /// <summary>
        /// <see cref="AgentUpdate.DownloadUrl"/> should point to a .zip file.
        /// </summary>
        Archive,

        /// <summary>
        /// <see cref="AgentUpdate.DownloadUrl"/> should point to a .exe file.
        /// </summary>
        Executable,

        /// <summary>
        /// The <see cref="AgentUpdate.DownloadUrl"/> should point to a .msi file.
        /// </summary>
        Installer,

        /// <summary>
        /// The <see cref="AgentUpdate.DownloadUrl"/> should point to a .exe installer file.
        /// </summary>
        ExeInstaller
    }

    public interface IAutoUpdateApi
    {
        Task<AgentUpdate> CheckForUpdate(AgentSetupType type, Guid? locationId);
    }
}
