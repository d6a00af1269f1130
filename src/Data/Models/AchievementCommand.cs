using i;

namespace Data.Models
{
	/// <summary>
	/// Base of the commands that report achievements; when one succeeds the network transfer lets
	/// the ad manager send its data too.
	/// </summary>
	public abstract class AchievementCommand : INetworkRequest
	{
		protected AchievementCommand(State state, string command) : base(state, command)
		{
		}
	}
}
