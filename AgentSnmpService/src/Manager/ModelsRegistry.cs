using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using _valrevel.ModelsDirectory.Api.Client;
using _valrevel.ModelsDirectory.Api.Client.Models;
using log4net;

namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// Tells the models directory of each model the agent finds, once per printer key while the
	/// agent runs.
	/// </summary>
	public class ModelsRegistry
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private static readonly HttpClient Client = new HttpClient();

		private readonly string _endpoint;
		private readonly ConcurrentDictionary<string, bool> _registered = new ConcurrentDictionary<string, bool>();

		public ModelsRegistry(string endpoint)
		{
			_endpoint = endpoint;
		}

		/// <summary>
		/// A failed registration is tried again the next time a discovery or a poll finds the model.
		/// </summary>
		public async Task RegisterModel(ModelDescriptor model)
		{
			if (!_registered.TryAdd(model.PrinterKey, true))
				return;
			try
			{
				await Client.PutAsync(new Uri(new Uri(_endpoint), "models").ToString(), new OidModelSaveRequest
				{
					ModelName = model.ModelName,
					FullModelKey = model.PrinterKey,
					SysObjectId = model.SysObjectId.ToStringWithoutLeadingDot(),
					SysDescription = model.SysDescription
				});
				Log.Info($"Registered model {model.ModelName} ({model.PrinterKey})");
			}
			catch
			{
				_registered.TryRemove(model.PrinterKey, out _);
				throw;
			}
		}
	}
}
