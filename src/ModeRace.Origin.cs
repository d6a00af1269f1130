public abstract partial class ModeRace
{
	/// <summary>Where a race mode's score counts from: FRONT scores grow (further is better), BACK scores are times (lower is better).</summary>
	public enum RaceModeOriginType
	{
		FRONT,
		BACK
	}
}
