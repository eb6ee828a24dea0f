namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// One discovery run; the printers it finds are saved with it.
	/// </summary>
	public interface IDiscovery
	{
		long? Id { get; }
		void Complete();
	}

	public interface IDiscoveryFactory
	{
		IDiscovery Create();
	}
}
