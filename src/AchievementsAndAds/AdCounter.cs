using Magic.Game.Common.User;

namespace AchievementsAndAds
{
	/// <summary>
	/// A counter kept by the ad manager (A() reads, A(n) sets), plus the records it reports:
	/// GW the views and clicks of one ad, RaceResult the figures of one race.
	/// </summary>
	public class AdCounter
	{
		private int value;

		public int A() { return value; }
		public int A(int newValue) { value = newValue; return value; }

		public class GW
		{
			public int aQj;
			public int aQK;
			public int aQk;
			public int aQJ;
		}

		/// <summary>
		/// One race: time in ms, distance, starts, finishes, top speed, longest jump, points.
		/// Crashes is filled by whoever counted them (0 when unknown).
		/// </summary>
		public class RaceResult
		{
			public int TrackId;
			public int TournamentId;
			public int Weather;
			public GameMode Mode;
			public RaceType Type;
			public int TimeMs;
			public int Distance;
			public int Starts;
			public int Finished;
			public int TrickGestures;
			public int TopSpeed;
			public int JumpDistance;
			public int Points;
			public int Replay;
			public int Crashes;

			public RaceResult(int trackId, int tournamentId, int weather, GameMode mode, RaceType type, int timeMs, int distance, int starts, int finished, int trickGestures, int topSpeed, int jumpDistance, int points, int replay)
			{
				TrackId = trackId;
				TournamentId = tournamentId;
				Weather = weather;
				Mode = mode;
				Type = type;
				TimeMs = timeMs;
				Distance = distance;
				Starts = starts;
				Finished = finished;
				TrickGestures = trickGestures;
				TopSpeed = topSpeed;
				JumpDistance = jumpDistance;
				Points = points;
				Replay = replay;
			}

			public int A() { return Crashes; }
			public int GetCrashes() { return Crashes; }
			public int a() { return Finished; }
			public int GetFinishCount() { return Finished; }
			public int d() { return Starts; }
			public int GetAttempts() { return Starts; }
			public int c() { return JumpDistance; }
			public int D() { return Distance; }
			public float E() { return TimeMs; }
			public int e() { return TopSpeed; }
			public int G() { return Weather; }
			public int TotalPoints() { return Points; }
		}
	}
}
