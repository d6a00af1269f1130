using System.Collections.Generic;
using AchievementsAndAds;
using Ghosts;

namespace Physics
{
	/// <summary>
	/// A skier's run: the race data it writes (credit, ski settings) and the stats the physics
	/// keeps while it runs.
	/// </summary>
	public class SkierRun
	{
		private readonly RaceGameData data;
		private readonly RunStats stats = new RunStats();

		public SkierRun( RaceGameData data )
		{
			this.data = data;
		}

		public int Credit
		{
			get { return data.Credit; }
			set { data.Credit = value; }
		}

		public RunStats GetStats()
		{
			return stats;
		}

		public void SetSkiSettings( SkiSettings settings )
		{
			data.SetTrack( settings );
		}
	}

	/// <summary>Per-run stats; the two maxima are kept in thousandths.</summary>
	public class RunStats
	{
		public readonly PositionLog PositionLog = new PositionLog();
		public readonly List<int> CollectedTargets = new List<int>();
		public int CrashCount;
		public int Distance;
		public int FlightDistance;
		/// <summary>A positive step after which the skier stops; 0 or below means none.</summary>
		public int StopStep;
		private int maxEdgeAngle;
		private int maxSlope;

		public int GetMaxEdgeAngle()
		{
			return maxEdgeAngle;
		}

		public void SetMaxEdgeAngle( int value )
		{
			maxEdgeAngle = value;
		}

		public int GetMaxSlope()
		{
			return maxSlope;
		}

		public void SetMaxSlope( int value )
		{
			maxSlope = value;
		}
	}

	/// <summary>
	/// Board positions by physics step. A run records into it; a run that starts with entries
	/// checks its positions against them. Steps before the resume step are not recorded again.
	/// </summary>
	public class PositionLog
	{
		private readonly SortedDictionary<int, DoubleVector3> entries = new SortedDictionary<int, DoubleVector3>();
		private int resumeStep;

		public SortedDictionary<int, DoubleVector3> GetEntries()
		{
			return entries;
		}

		public void Record( int step, DoubleVector3 position )
		{
			if ( step >= resumeStep )
			{
				entries[step] = position;
			}
		}

		public bool TryGet( int step, out DoubleVector3 position )
		{
			return entries.TryGetValue( step, out position );
		}

		/// <summary>Drops every entry after the step.</summary>
		public void CutAfter( int step )
		{
			RemoveWhere( step + 1 );
		}

		/// <summary>Drops the step's entry and every later one.</summary>
		public void DiscardFrom( int step )
		{
			RemoveWhere( step );
		}

		/// <summary>Recording goes on from the step, keeping the entries there are.</summary>
		public void ContinueFrom( int step )
		{
			resumeStep = step;
		}

		public void ResumeAt( int step )
		{
			ContinueFrom( step );
		}

		public void RestartAt( int step )
		{
			ContinueFrom( step );
		}

		private void RemoveWhere( int firstStep )
		{
			List<int> later = new List<int>();
			foreach ( int key in entries.Keys )
			{
				if ( key >= firstStep )
				{
					later.Add( key );
				}
			}
			foreach ( int key in later )
			{
				entries.Remove( key );
			}
		}
	}
}
