namespace Magic.Game.Common
{
	/// <summary>The framework's shared constants (the callers only name the class).</summary>
	public static class Constants
	{
	}
}
