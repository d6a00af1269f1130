namespace Client
{
	/// <summary>One tournament of the calendar the server sends (TournamentDataRequest).</summary>
	public class TournamentEntry
	{
	}
}
