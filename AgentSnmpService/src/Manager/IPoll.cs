namespace Agent.SnmpService.Manager
{
	/// <summary>
	/// One polling run; the results of its printers are saved with it.
	/// </summary>
	public interface IPoll
	{
		long? Id { get; }
		void Complete();
		void Cancel();
	}

	public interface IPollFactory
	{
		IPoll CreatePoll();
	}
}
