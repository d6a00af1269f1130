using System.Collections.Generic;
using J;

namespace Controls
{
	/// <summary>The mini mode as the race states, the HUD and the achievements read it.</summary>
	public partial class MiniMode
	{
		public List<SkierEvent> Events
		{
			get { return messages; }
		}

		public List<Co> Flags
		{
			get { return flags; }
		}

		/// <summary>The time the HUD shows: the race time, or the time left in time attack.</summary>
		public float NY
		{
			get { return (float) lastSampleTime; }
		}

		public int PassedFlags()
		{
			return GetPassedFlagCount();
		}

		public bool IsComplete()
		{
			return CheckFlagPairs();
		}

		/// <summary>Ends the run where it is: no restart after a penalty.</summary>
		public void Freeze()
		{
			RequestFinish();
		}

		public ResultKind c()
		{
			return GetResultKind();
		}

		/// <summary>Splits passed so far.</summary>
		public int J()
		{
			return GetNextFlagIndex();
		}

		/// <summary>Checkpoints announced so far.</summary>
		public int k()
		{
			return GetTimedFlagIndex();
		}

		/// <summary>A flawless run: no crash so far.</summary>
		public bool e()
		{
			return gameState == null || gameState.Stats.CrashCount == 0;
		}

		/// <summary>Time attack scores how far the skier gets; the other modes score the time.</summary>
		public ModeRace.RaceModeOriginType GetOriginType()
		{
			return this is TimeAttackMode ? ModeRace.RaceModeOriginType.FRONT : ModeRace.RaceModeOriginType.BACK;
		}
	}
}
