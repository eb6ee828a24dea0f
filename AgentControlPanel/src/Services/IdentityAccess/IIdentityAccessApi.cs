using System.Threading.Tasks;

namespace Agent.ControlPanel.Services.IdentityAccess
{
    /// <summary>
    /// API key value pairs specific to IAM v. 
    /// For API value pairs specific to other APIs, but still IAM related see methods named with 'TokeniseValue' in <see cref="IIdentityAccessConnection"/>.
    /// </summary>
    public interface IIdentityAccessApi
    {
        /// <summary>
        /// Authenticates a user with the specified password.
        /// </summary>
        /// <param name="username">Username of the one logging in.</param>
        /// <param name="password">Corresponding password for username.</param>
        Task<BearerToken> Login(string username, string password);

        /// <summary>
        /// Logging in is valid for 'session timeout'. Every time a user interacts with the service the
        /// 'session timeout' should be refreshed using this method.
        /// </summary>
        /// <param name="refreshTokenId">Refresh token the logged in user used to access.</param>
        Task<BearerToken> RefreshSession(string refreshTokenId);
    }
}
