namespace Agent.SnmpService.Manager
{
	using Server.Data.Dto;

	/// <summary>
	/// Told each time the server gives new settings for the agent's location.
	/// </summary>
	public interface IWhenLocationSettingsChanged
	{
		void LocationSettingsChanged(LocationDto location);
	}
}
