namespace OBMETRO.SmartCard.Client.Plugins
{
	/// <summary>
	/// Marks a Data Plugin that works without a Sync type service.
	/// </summary>
	public interface IClientOfflineBase
	{
	}
}
