using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Agent.ControlPanel.Services.IdentityAccess
{
    /// <summary>
    /// Used by APIs to make authenticated calls.
    /// Contains and manages tokens internally.
    /// Decides which token to send.
    /// Requests new tokens if needed.
    /// </summary>
    public interface IAuthenticatedConnection
    {
        /// <summary>
        /// Performs requests to the API with necessary authentication headers added based on logged in user.
        /// </summary>
        /// <typeparam name="T">Type of object returned from API</typeparam>
        /// <param name="apiAction">The API call.</param>
        /// <returns>Result of API call</returns>
        /// <remarks>Method can call API more than once, e.g. when trying to get a new access token.</remarks>
        Task<T> RequestApi<T>(Func<string, Task<T>> apiAction);

        /// <summary>
        /// Performs requests to the API with necessary authentication headers added based on logged in user.
        /// </summary>
        /// <param name="apiAction">The API call.</param>
        /// <returns>Task for API call</returns>
        /// <remarks>Method can call API more than once, e.g. when trying to get a new access token.</remarks>
        Task RequestApi(Func<string, Task> apiAction);
    }
}
