/// <summary>More of ModeGameValidation: the player-ready sound flag the loading screen reads.</summary>
public partial class ModeGameValidation
{
	/// <summary>
	/// Set once the player-ready sound has been queued; the loading screen then skips its hint.
	/// This build queues no such sound, so it stays false.
	/// </summary>
	public bool hasPlayedReadySound;
}
