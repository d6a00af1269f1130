/*
 * Sends a "createprivatetournament" request with a start time in epoch milliseconds, a duration in
 * seconds, the tournament id and, only when non-empty, a properties string.
 */
using System;
using i;

namespace Game2
{
	public class CreatePrivateTournamentRequest : INetworkRequest
	{
		/// <summary>
		/// Each value is its length in seconds, e.g. Minutes15 = 15 × 60 = 900; the cast to int
		/// sends this number unchanged.
		/// </summary>
		public enum Duration
		{
			Minutes15 = 900,
			Minutes30 = 1800,
			Minutes60 = 3600,
			Minutes120 = 7200,
			Minutes240 = 14400,
			Minutes360 = 21600
		}

		public int DurationSeconds;

		public CreatePrivateTournamentRequest(State guiState, DateTime startTime, CreatePrivateTournamentRequest.Duration duration, int tournamentId, string properties) : base(guiState, "createprivatetournament")
		{
			this.DurationSeconds = (int)duration;
			DateTime ticks = startTime.ToUniversalTime();
			DateTime epoch = new DateTime(1970, 1, 1);
			
			// DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds since 1970-01-01;
			// e.g. a start one second after the epoch is 10,000,000 ticks, giving 1000.
			long startMillis = (ticks.Ticks - epoch.Ticks) / 10000L;
			base.A("starttime", startMillis);
			base.A("duration", (int)duration);
			base.A("tournamentid", tournamentId);

			if (!string.IsNullOrEmpty(properties))
			{
				base.A("properties", properties);
			}
		}

		public override bool A()
		{
			return !this.e();
		}
	}
}
