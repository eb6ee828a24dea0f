/*
 * Holds one login's bearer token and runs API calls with it. The token is fetched on first use,
 * and refreshed and retried once when a call reports it expired. Both RequestApi overloads share
 * the same mutable _token, so concurrent callers can each trigger a login or a refresh.
 */
using System;
using System.Threading.Tasks;

namespace Agent.ControlPanel.Services.IdentityAccess
{
	/// <summary>
	/// this class is to be the part of the higher context for any business-requested operation with api
	/// it manages access token recieving and refreshing
	/// </summary>
	public class AuthenticatedConnection : IAuthenticatedConnection
	{
		private readonly IIdentityAccessApi _api;
		private readonly string _username;
		private readonly string _password;
		/// <summary>
		/// Null until the first Connect. It is replaced by each Connect or RefreshSession.
		/// </summary>
		private BearerToken _token;

		public AuthenticatedConnection(IIdentityAccessApi api, string username, string password)
		{
			_api = api;
			_username = username;
			_password = password;
		}

		public async Task Connect()
		{
			_token = await _api.Login(_username, _password);
		}

		private async Task RefreshSession()
		{
			// Uses the refresh token from the current token, so it needs an earlier successful
			// Connect.
			_token = await _api.RefreshSession(_token.RefreshToken);
		}

		/// <summary>
		/// The callback receives the access token string. Only TokenExpiredException leads to a
		/// refresh; an expiry on the retry, or any other exception, reaches the caller.
		/// </summary>
		public async Task<T> RequestApi<T>(Func<string, Task<T>> apiAction)
		{
			if (_token == null)
				await Connect();

			try
			{
				return await apiAction(_token.AccessToken);
			}
			catch (TokenExpiredException _)
			{
				await RefreshSession();
				
				return await apiAction(_token.AccessToken);
			}
		}

		public async Task RequestApi(Func<string, Task> apiAction)
		{
			if (_token == null)
				await Connect();

			try
			{
				// Same flow as the generic overload, for calls that return no value.
				await apiAction(_token.AccessToken).PreserveStackTrace();
			}
			catch (TokenExpiredException _)
			{
				await RefreshSession();
				 await apiAction(_token.AccessToken);
			}
		}
	}
}
