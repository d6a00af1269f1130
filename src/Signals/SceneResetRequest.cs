namespace Signals
{
	/// <summary>
	/// Sent to every node once a loading phase has finished, so they reset to the new scene.
	/// </summary>
	public class SceneResetRequest
	{
	}
}
