/*
 * Contract for an asynchronous agent update that reports its outcome as a boolean.
 */
using System.Threading.Tasks;

namespace Agent.AutoUpdater
{
    public interface IUpdateInstaller
    {
        Task<bool> UpdateAgent();
    }
}
