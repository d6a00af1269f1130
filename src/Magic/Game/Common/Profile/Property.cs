namespace Magic.Game.Common.Profile
{
	/// <summary>The profile parts the server keeps, by the names it keeps them under.</summary>
	public enum Property
	{
		APPEARANCE,
		CONTROLS,
		TRACKLIST,
		PROGRESS
	}
}
