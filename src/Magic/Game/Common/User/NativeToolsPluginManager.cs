using Client;

namespace Magic.Game.Common.User
{
	/// <summary>The manager of the native tools plugin, added under the root at start.</summary>
	public class NativeToolsPluginManager : PluginManager
	{
		protected override string GetPluginName()
		{
			return "NativeToolsPlugin";
		}
	}
}
