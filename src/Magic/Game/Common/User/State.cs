namespace Magic.Game.Common.User
{
	/// <summary>The state base as seen from Magic.Game.Common.User (same framework state).</summary>
	public class State : global::State
	{
	}
}
