/*
 * Adds no members to ClientDataBase; it only implements IClientOfflineBase as a base type for
 * offline plugins.
 */
namespace OBMETRO.SmartCard.Client.Plugins
{
	[System.ComponentModel.Description("Abstract class to sub class from for an Offline Data Plugin. Use this class if you are not going to use a Sync type service.")]
	public abstract class ClientOfflineBase : ClientDataBase, IClientPluginBase, IClientDataBase, IClientOfflineBase
	{
		protected ClientOfflineBase() { }
	}
}
