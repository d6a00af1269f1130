/*
 * Base class for the ski mini modes. It tracks gates, timed checkpoints, feature-map crash checks,
 * penalties and powerup tokens for one skier, and queues the resulting events in messages. The
 * six-argument Create builds the subclass, attaches the clock, race data and replay flag, and then
 * calls Initialize. SetGameState must supply the skier physics before Reset, Update or the flag
 * methods run. MiniModeState copies the progress fields out and back so a run can be saved and
 * restored.
 */
using System;
using System.Collections.Generic;
using Pipes;
using Game2;
using RuntimeFlags;
using J;
using AchievementsAndAds;
using Ghosts;
using Physics;
using UnityEngine;
using Magic.Game.Common.User;

namespace Controls
{
	public partial class MiniMode
	{
		public enum ResultKind
		{
			Default,
			Custom
		}
		
		/// <summary>
		/// A plain copy of the progress fields. Because it is nested, it can reach the mode's
		/// private penalty fields directly. ArcadeModeState extends Capture and Restore and calls
		/// these base versions first.
		/// </summary>
		public class MiniModeState
		{
			public bool wasCrashed = false;
			public int finishedInTime = 0;
			public bool raceStarted = false;
			public int speedTokens = 0;
			public int jumpTokens = 0;
			public int magnetTokens = 0;
			public int slowTokens = 0;
			public int ghostTokens = 0;
			public int boostTokens = 0;
			public int passedFlags = 0;
			protected int bestFinish = 0;
			protected int nextFlagIndex = 0;
			protected int passedFlagIndex = 0;
			protected int flagCursor = 0;
			protected int timedFlagIndex = 0;
			protected double penaltyStart = 0;
			protected double penaltyRemaining = 0;
			
			public MiniModeState ()
			{
			}
			
			/// <summary>
			/// Crash, race-started and passed-count values go through the setters, and the other
			/// values are written straight to the fields. Run state, time scale and the penalty,
			/// disqualified and flag-failed flags are not part of the snapshot.
			/// </summary>
			public virtual void Restore (MiniMode mode)
			{
				mode.SetHasCrashed (this.wasCrashed);
				mode.speedTokens = this.speedTokens;
				mode.jumpTokens = this.jumpTokens;
				mode.magnetTokens = this.magnetTokens;
				mode.slowTokens = this.slowTokens;
				mode.ghostTokens = this.ghostTokens;
				mode.boostTokens = this.boostTokens;
				mode.finishedInTime = this.finishedInTime;
				mode.SetRaceStarted (this.raceStarted);
				mode.SetPassedFlagCount (this.passedFlags);
				mode.bestFinish = this.bestFinish;
				mode.nextFlagIndex = this.nextFlagIndex;
				mode.passedFlagIndex = this.passedFlagIndex;
				mode.flagCursor = this.flagCursor;
				mode.timedFlagIndex = this.timedFlagIndex;
				mode.penaltyStart = this.penaltyStart;
				mode.penaltyRemaining = this.penaltyRemaining;
			}
			
			public virtual void Capture (MiniMode mode)
			{
				this.wasCrashed = mode.GetHasCrashed ();
				this.speedTokens = mode.speedTokens;
				this.jumpTokens = mode.jumpTokens;
				this.magnetTokens = mode.magnetTokens;
				this.slowTokens = mode.slowTokens;
				this.ghostTokens = mode.ghostTokens;
				this.boostTokens = mode.boostTokens;
				this.finishedInTime = mode.finishedInTime;
				this.raceStarted = mode.GetRaceStarted ();
				this.passedFlags = mode.GetPassedFlagCount ();
				this.bestFinish = mode.bestFinish;
				this.nextFlagIndex = mode.nextFlagIndex;
				this.passedFlagIndex = mode.passedFlagIndex;
				this.flagCursor = mode.flagCursor;
				this.timedFlagIndex = mode.timedFlagIndex;
				this.penaltyStart = mode.penaltyStart;
				this.penaltyRemaining = mode.penaltyRemaining;
			}

		}
		
		public enum RunState
		{
			Idle,
			Active
		}
		protected const int LookaheadFlags = 10;
		protected const int DefaultStepLimit = 100;
		public bool rewindAllowed;
		/// <summary>
		/// Each entry is compared against the skier's spline distance; reaching the last entry
		/// finishes the round.
		/// </summary>
		public List<double> flagTimes = null;
		public FeatureMap crashMap = null;
		/// <summary>
		/// Set to 1 when the finish was no slower than the reference time or no reference existed,
		/// and 0 otherwise.
		/// </summary>
		public int finishedInTime;
		public List<DuelContext> trackPoints = null;
		public List<Co> flags = null;
		public FeatureMap speedMap = null;
		public List<SkierEvent> messages = new List<SkierEvent > ();
		public double difficulty = 1.0;
		public int speedTokens;
		public int jumpTokens;
		public int magnetTokens;
		public int slowTokens;
		public int ghostTokens;
		public int boostTokens;
		public double lastSampleTime;
		/// <summary>
		/// With more than one lap, each round except the last is judged against the best time for
		/// that round instead of the best total.
		/// </summary>
		public int requiredLaps = 1;
		public SkiSettings skiSettings = new SkiSettings ();
		public DoubleVector3 lastPosition = DoubleVector3.aOu;
		/// <summary>
		/// The smallest reference finish from trackData. A value of 0 means there is no reference.
		/// </summary>
		protected int bestFinish;
		protected int nextFlagIndex;
		protected int passedFlagIndex;
		protected int flagCursor;
		protected int timedFlagIndex;
		protected bool isReplay;
		protected bool initialized;
		private double penaltyStart;
		protected bool finishRequested;
		protected IClock inputSource;
		protected MiniMode.RunState runState;
		private double timeScale;
		private bool hasCrashed;
		protected RaceInfo2 trackData;
		private bool ended;
		private bool raceStarted;
		private bool disqualified;
		private bool hasPenalty;
		private bool flagFailed;
		private int passedFlagCount;
		private bool timeUpdated;
		private bool isStuck;
		private double penaltyRemaining;
		/// <summary>
		/// The minimum crash-map alpha the skier's position must reach.
		/// </summary>
		protected double crashThreshold = 1.0;
		protected SkierPhysic gameState;
		
		public double GetTimeScale ()
		{
			return this.timeScale;
		}

		protected void SetTimeScale (double value)
		{
			this.timeScale = value;
		}

		public bool GetHasCrashed ()
		{
			return this.hasCrashed;
		}

		protected void SetHasCrashed (bool value)
		{
			this.hasCrashed = value;
		}

		public int GetNextFlagIndex ()
		{
			return this.nextFlagIndex;
		}

		public double GetNextFlagTime ()
		{
			return this.flagTimes [this.nextFlagIndex];
		}

		public int GetFlagIndex ()
		{
			return this.passedFlagIndex;
		}

		public int GetTimedFlagIndex ()
		{
			return this.timedFlagIndex;
		}

		public bool GetEnded ()
		{
			return this.ended;
		}

		protected void SetEnded (bool value)
		{
			this.ended = value;
		}

		public bool GetRaceStarted ()
		{
			return this.raceStarted;
		}

		protected void SetRaceStarted (bool value)
		{
			this.raceStarted = value;
		}

		public bool GetDisqualified ()
		{
			return this.disqualified;
		}

		protected void SetDisqualified (bool value)
		{
			this.disqualified = value;
		}

		public bool GetHasPenalty ()
		{
			return this.hasPenalty;
		}

		protected void SetHasPenalty (bool value)
		{
			this.hasPenalty = value;
		}

		public bool GetFlagFailed ()
		{
			return this.flagFailed;
		}

		protected void SetFlagFailed (bool value)
		{
			this.flagFailed = value;
		}

		public int GetPassedFlagCount ()
		{
			return this.passedFlagCount;
		}

		protected void SetPassedFlagCount (int value)
		{
			this.passedFlagCount = value;
		}

		public bool GetTimeUpdated ()
		{
			return this.timeUpdated;
		}

		protected void SetTimeUpdated (bool value)
		{
			this.timeUpdated = value;
		}

		public MiniMode.RunState GetRunState ()
		{
			return this.runState;
		}

		public void SetRunState (MiniMode.RunState value)
		{
			this.ApplyRunState (value);
		}
		
		public bool GetIsStuck ()
		{
			return this.isStuck;
		}

		protected void SetIsStuck (bool value)
		{
			this.isStuck = value;
		}

		public virtual bool IsFlagCrashEnabled ()
		{
			return this.CheckFlagCrash ();
		}
		
		/// <summary>
		/// Crashes when the lookup fails or the alpha at GetHeading() is below crashThreshold; with
		/// the default of 1.0, only a full alpha avoids a crash. Without a crash map, this method
		/// never reports a crash. The debug log is skipped while the physics already has a crash
		/// countdown.
		/// </summary>
		public bool CheckCrashMap ()
		{
			if (this.crashMap != null)
			{
				Color color;
				bool found = this.crashMap.A (this.gameState.GetHeading (), out color, false);
				if (!found || !(color.a >= this.crashThreshold))
				{
					if (!this.gameState.HasCrashCountdown ())
					{
						global::Client.Logger.Debug (LogCat.PHYSICS, "CrashMap value: " + color.a + " limit: " + this.crashThreshold + " worked: " + found);
					}
					this.SetHasCrashed (true);
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// A new penalty starts only when none is counting down. It records a restart point 20
		/// behind the current spline distance, sets 1.0 to be reduced by c() on each call, and
		/// steps passedFlagIndex back to the missed gate. When the countdown ends, the race
		/// restarts there unless a finish was requested.
		/// </summary>
		protected virtual void UpdatePenalty ()
		{
			if (this.GetHasPenalty () && this.penaltyRemaining <= 0.0)
			{
				this.penaltyStart = this.gameState.GetSplineDistance () - 20.0;
				this.penaltyRemaining = 1.0;
				this.passedFlagIndex--;
			}
			if (this.penaltyRemaining > 0.0)
			{
				double deltaTime = this.inputSource.c ();
				this.penaltyRemaining -= deltaTime;
				if (this.penaltyRemaining <= 0.0 && !this.finishRequested)
				{
					this.gameState.StartRace (this.penaltyStart);
				}
			}
		}
		
		/// <summary>
		/// Only the arcade mode receives the track context. MINIMODE_EXTREME and any unlisted mode
		/// produce a plain MiniMode.
		/// </summary>
		public static MiniMode Create (GameMode mode, string trackName, DuelContext context)
		{
			MiniMode result;
			
			switch (mode)
			{
			case Magic.Game.Common.User.GameMode.MINIMODE_ARCADE:
				result = new ArcadeMode (trackName, context);
				break;
			case Magic.Game.Common.User.GameMode.MINIMODE_EXTREME:
				result = new MiniMode ();
				break;
			case Magic.Game.Common.User.GameMode.MINIMODE_EXTREMEICE:
				result = new IceMode ();
				break;
			case Magic.Game.Common.User.GameMode.MINIMODE_LASTDOWNSWING:
				result = new ReplayPlayback ();
				break;
			case Magic.Game.Common.User.GameMode.MINIMODE_ROWDY:
				result = new RowdyMode ();
				break;
			case Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK:
				result = new TimeAttackMode (trackName);
				break;
			default:
				result = new MiniMode ();
				break;
			}
			return result;
		}
		
		/// <summary>
		/// The clock, race data and replay flag are assigned before Initialize, because ArcadeMode
		/// uses the clock for raycasts during setup.
		/// </summary>
		public static MiniMode Create (GameMode mode, IClock clock, RaceInfo2 raceInfo, bool replay, string trackName, DuelContext context)
		{
			MiniMode miniMode = MiniMode.Create (mode, trackName, context);
			miniMode.inputSource = clock;
			miniMode.trackData = raceInfo;
			miniMode.isReplay = replay;
			miniMode.Initialize ();
			return miniMode;
		}
		
		public virtual MiniMode.MiniModeState CreateState()
		{
			return new MiniMode.MiniModeState ();
		}
		
		public virtual MiniMode.ResultKind GetResultKind ()
		{
			return MiniMode.ResultKind.Custom;
		}
		
		public void RequestFinish ()
		{
			this.finishRequested = true;
		}
		
		public void Step ()
		{
		}
		
		public virtual void Cleanup ()
		{
		}
		
		/// <summary>
		/// bestFinish is computed only on the first Reset. After that, each Reset clears the
		/// per-run flags and rereads the powerup tokens from the current round.
		/// </summary>
		public virtual void Reset ()
		{
			if (!this.initialized)
			{
				this.initialized = true;
				this.ComputeBestFinish ();
			}
			this.SetHasCrashed (false);
			this.SetHasPenalty (false);
			this.SetDisqualified (false);
			this.SetFlagFailed (false);
			this.SetRaceStarted (false);
			this.SetTimeUpdated (false);
			this.SetIsStuck (false);
			this.ReadPowerups ();
		}
		
		/// <summary>
		/// Keeps the smallest art among results that have an arj entry. For example, with 62000 and
		/// 58000 it stores 58000; with no such results it leaves 0.
		/// </summary>
		protected virtual void ComputeBestFinish ()
		{
			this.bestFinish = 0;
			int best = int.MaxValue;
			for (int index = 0; index < this.trackData.Results.Count ; ++index)
			{
				var item = this.trackData.Results [index];
				if (item.arj != null && item.arj.art < best)
				{
					best = item.arj.art;
				}
			}
			if (best < int.MaxValue)
			{
				this.bestFinish = best;
			}
		}
		
		/// <summary>
		/// Returns the smallest LL for the given round among results whose game data loads, or 0 if
		/// none load. Each loaded result needs at least round + 1 rounds.
		/// </summary>
		protected virtual int GetFlagTime (int round)
		{
			int best = int.MaxValue;
			for (int index = 0; index < this.trackData.Results.Count; ++index)
			{
				var item = this.trackData.Results [index];
				RaceGameData gameData;

				if (RaceGameData.TryLoad (item.arJ, out gameData))
				{
					if (gameData.Rounds [round].LL < best)
					{
						best = gameData.Rounds [round].LL;
					}
				}
			}
			
			if (best < int.MaxValue)
			{
				return best;
			}
			return 0;
		}
		
		/// <summary>
		/// Returns -1 when there is no speed map or the lookup fails, and otherwise the alpha at
		/// GetHeading().
		/// </summary>
		public virtual double SampleSpeed ()
		{
			if (this.speedMap == null)
			{
				return -1.0;
			}
			Color color;
			bool found = this.speedMap.A (this.gameState.GetHeading (), out color, true);
			if (!found)
			{
				return -1.0;
			}
			return (double)color.a;
		}
		
		/// <summary>
		/// Hands out a running penalty once: the remaining time and restart point are returned, and
		/// the countdown is set to 0.
		/// </summary>
		public bool TakePenalty (out double remaining, out double start)
		{
			remaining = 0.0;
			start = 0.0;
			if (this.penaltyRemaining > 0.0)
			{
				remaining = this.penaltyRemaining;
				start = this.penaltyStart;
				this.penaltyRemaining = 0.0;
				return true;
			}
			return false;
		}
		
		protected virtual void Initialize ()
		{
		}
		
		/// <summary>
		/// The passed count rises only for gates actually passed, not for missed gates.
		/// </summary>
		public virtual bool CheckFlagPairs ()
		{
			global::Client.Logger.A (LogCat.GAMEPLAY, "flag pair count: " + this.flags.Count);
			global::Client.Logger.A (LogCat.GAMEPLAY, "passed flag count: " + this.GetPassedFlagCount ());
			return this.flags.Count == this.GetPassedFlagCount ();
		}
		
		/// <summary>
		/// The crossing time is interpolated within the step. For example, with GetTrackPosition()
		/// at 98, spline distance at 102 and the checkpoint at 100, fraction is 0.5. With C() at 10
		/// and c() at 0.02, the crossing is at 10.01 and is reported as 10010 milliseconds.
		/// </summary>
		protected virtual bool TryPassTimedFlag ()
		{
			double flagTime = this.flagTimes [this.nextFlagIndex];
			if (this.gameState.GetSplineDistance () >= flagTime)
			{
				double time = this.inputSource.C ();
				double fraction = (flagTime - this.gameState.GetTrackPosition ()) / (this.gameState.GetSplineDistance () - this.gameState.GetTrackPosition ());
				double exactTime = time + this.inputSource.c () * fraction;
				int milliseconds = (int)(exactTime * 1000.0);
				CheckpointInfo item = new CheckpointInfo (this.nextFlagIndex, milliseconds, false);
				this.messages.Add (item);
				this.gameState.qt.GetCurrentRound ().Lj.Add (milliseconds);
				this.nextFlagIndex++;
				// At the last checkpoint the round time is stored. A non-final lap is compared
				// with that round's best time; otherwise the total is compared with bestFinish and
				// a FinishEvent is emitted. A zero reference or an equal time counts as in time.
				// Setting raceStarted afterwards stops ProcessFlags.
				if (this.nextFlagIndex >= this.flagTimes.Count)
				{
					global::Client.Logger.A (LogCat.PHYSICS, "Finish, finaltime = " + milliseconds);
					this.gameState.qt.GetCurrentRound ().LL = milliseconds;
					bool inTime;
					if (this.requiredLaps > 1 && this.gameState.qt.CurrentRoundIndex < this.requiredLaps - 1)
					{
						int roundBest = this.GetFlagTime (this.gameState.qt.CurrentRoundIndex);
						int roundDifference = roundBest - this.gameState.qt.GetCurrentRound ().LL;
						inTime = (roundBest == 0 || roundDifference >= 0);
					}
					else
					{
						int totalDifference = this.bestFinish - this.gameState.qt.TotalFinalTime ();
						inTime = (this.bestFinish == 0 || totalDifference >= 0);
						this.messages.Add (new FinishEvent ());
					}
					this.finishedInTime = (inTime ? 1 : 0);
					this.ResetPowerups ();
					this.SetRaceStarted (true);
				}
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Announces the upcoming checkpoint once the skier is within 100 of it; for a checkpoint
		/// at 500, this happens at 400. The event carries nextFlagIndex, and timedFlagIndex
		/// advances so each checkpoint is announced once.
		/// </summary>
		protected virtual void TryStartTimedFlag ()
		{
			if (this.timedFlagIndex >= this.flagTimes.Count && this.timedFlagIndex > this.nextFlagIndex)
			{
				return;
			}
			double startDistance = this.flagTimes [this.timedFlagIndex] - 100.0;
			if (this.gameState.GetSplineDistance () >= startDistance)
			{
				CheckpointInfo item = new CheckpointInfo (this.nextFlagIndex, 0, true);
				this.messages.Add (item);
				this.timedFlagIndex++;
			}
		}
		
		/// <summary>
		/// Reads every kind and value pair the current round's Ll yields. Kinds 0 to 5 set boost,
		/// slow, jump, magnet, ghost and speed tokens, and magnet is only set while its feature
		/// toggle is on. Later pairs overwrite earlier ones, and unknown kinds are ignored. Kind
		/// 255 forces a crash unless rewindAllowed.
		/// </summary>
		protected virtual void ReadPowerups ()
		{
			int kind;
			int value;
			bool found = this.gameState.qt.GetCurrentRound ().Ll.A (((ISkier)this.gameState).F (), out kind, out value);
			while (found)
			{
				switch (kind)
				{
				case 0:
					this.boostTokens = value;
					break;
				case 1:
					this.slowTokens = value;
					break;
				case 2:
					this.jumpTokens = value;
					break;
				case 3:
					if (global::Client.Logger.IsEnabled (FeatureToggles.aic))
					{
						this.magnetTokens = value;
					}
					break;
				case 4:
					this.ghostTokens = value;
					break;
				case 5:
					this.speedTokens = value;
					break;
				case 255:
					if (!this.rewindAllowed)
					{
						this.SetHasCrashed (true);
						global::Client.Logger.a ("Crash triggerd: found rewind char, but it is not allowed");
					}
					break;
				}
				found = this.gameState.qt.GetCurrentRound ().Ll.A (((ISkier)this.gameState).F (), out kind, out value);
			}
		}
		
		protected virtual void ResetPowerups ()
		{
			this.speedTokens = 0;
			this.jumpTokens = 0;
			this.slowTokens = 0;
			this.ghostTokens = 0;
			this.boostTokens = 0;
		}
		
		public virtual void SetVisible (bool visible)
		{
		}
		
		public void SetGameState (SkierPhysic state)
		{
			this.gameState = state;
		}
		
		/// <summary>
		/// The time scale is 0 for Idle and 2.2 for Active.
		/// </summary>
		protected void ApplyRunState (MiniMode.RunState state)
		{
			this.runState = state;
			this.SetTimeScale (0.0);
			if (this.runState == MiniMode.RunState.Active)
			{
				this.SetTimeScale (2.2);
			}
		}
		
		/// <summary>
		/// Gate checks pause while a penalty counts down, and the penalty itself advances only in
		/// the Active run state.
		/// </summary>
		public virtual void Update ()
		{
			if (this.penaltyRemaining <= 0.0)
			{
				this.CheckNextFlag ();
			}
			if (this.GetRunState () == MiniMode.RunState.Active)
			{
				this.UpdatePenalty ();
			}
			this.UpdateLastSample ();
		}
		
		/// <summary>
		/// Searches the spline for GetHeading() within a window around the current spline distance.
		/// The window's half-width is twice C() of heading minus velocity, plus 1. For example, at
		/// distance 100 with that value at 5, the window runs from 89 to 111. Both ends then go
		/// through MathUtil.e with 0 and MathUtil.F with the spline's C().
		/// </summary>
		public virtual double GetPredictedTime ()
		{
			double speed = (this.gameState.GetHeading () - this.gameState.GetVelocity ()).C ();
			double range = 2.0 * speed;
			double from = this.gameState.GetSplineDistance () - range - 1.0;
			double to = this.gameState.GetSplineDistance () + range + 1.0;
			from = MathUtil.e (from, 0.0);
			from = MathUtil.F (from, this.gameState.trackSpline.C ());
			to = MathUtil.e (to, 0.0);
			to = MathUtil.F (to, this.gameState.trackSpline.C ());
			double result = this.gameState.trackSpline.A (this.gameState.GetHeading (), from, to, false);
			return result;
		}
		
		/// <summary>
		/// Does nothing once raceStarted is set, which happens at the finish. The loop lets several
		/// checkpoints pass in one call.
		/// </summary>
		public virtual void ProcessFlags ()
		{
			if (this.GetRaceStarted ())
			{
				return;
			}
			this.TryStartTimedFlag ();
			while (this.nextFlagIndex < this.flagTimes.Count && this.TryPassTimedFlag ())
			{
			}
			// HUD events are sent when the simulation is active with speed below 10 after at least
			// 10 of distance, or when the simulation is inactive and the skier is airborne at
			// speed 10 or more.
			if (this.gameState.IsSimulationActive ())
			{
				if (this.gameState.GetSpeed () < 10.0 && this.gameState.GetDistance () >= 10.0)
				{
					HudStatusEvent item = new HudStatusEvent (this.gameState.IsSimulationActive (), (float)this.gameState.GetDistance ());
					this.messages.Add (item);
				}
			}
			else if (this.gameState.IsAirborne () && this.gameState.GetSpeed () >= 10.0)
			{
				HudStatusEvent item2 = new HudStatusEvent (this.gameState.IsSimulationActive (), (float)this.gameState.GetDistance ());
				this.messages.Add (item2);
			}
		}
		
		protected virtual void UpdateLastSample ()
		{
			this.lastSampleTime = this.inputSource.C ();
		}
		
		public virtual void OnLateUpdate ()
		{
		}
		
		/// <summary>
		/// Replays never crash here. The cursor moves forward until the following gate lies at or
		/// beyond the spline distance, capped at Count - 2. It then moves back while its own gate
		/// lies beyond that distance. The gate at the cursor and the one after it are tested, so at
		/// least two gates are needed.
		/// </summary>
		private bool CheckFlagCrash ()
		{
			if (this.isReplay)
			{
				return false;
			}
			int i;
			for (i = this.flagCursor; i < this.flags.Count - 2; ++i)
			{
				var item = this.flags[i + 1];

				if (item.mz >= this.gameState.GetSplineDistance ())
				{
					break;
				}
			}
			while (i > 0 && this.flags[i].mz > this.gameState.GetSplineDistance ())
			{
				--i;
			}
			this.flagCursor = i;
			for (i = 0; i < 2; i++)
			{
				Co flag = this.flags [this.flagCursor + i];
				Co.FlagPassed flagPassed;
				bool failed;
				if (flag.A (this.gameState, true, out flagPassed, out failed))
				{
					this.SetFlagFailed (this.GetFlagFailed () | failed);
					switch (flagPassed)
					{
					case Co.FlagPassed.FLAG_CRASHED_LEFT:
					case Co.FlagPassed.FLAG_CRASHED_RIGHT:
						global::Client.Logger.Debug (LogCat.PHYSICS, string.Concat (new object[]
						                                               {
							"Skicrash: flag2: ",
							this.passedFlagIndex,
							" ",
							flagPassed
						}));
						this.SetHasCrashed (true);
						return true;
					}
				}
			}
			return false;
		}
		
		public double GetNextFlagDistance ()
		{
			if (this.passedFlagIndex < this.flags.Count)
			{
				Co flag = this.flags [this.passedFlagIndex];
				return flag.mz;
			}
			return -1.0;
		}
		
		/// <summary>
		/// A passed gate advances both the index and the count, while a crash leaves the index
		/// unchanged. A miss advances the index and sets the penalty, and it marks the skier
		/// disqualified only for the left side. The miss is ignored entirely while E() is true.
		/// </summary>
		private void CheckNextFlag ()
		{
			if (this.passedFlagIndex >= this.flags.Count)
			{
				return;
			}
			Co flag = this.flags [this.passedFlagIndex];
			Co.FlagPassed flagPassed;
			bool failed;
			if (!flag.A (this.gameState, !this.isReplay, out flagPassed, out failed))
			{
				return;
			}
			this.SetFlagFailed (this.GetFlagFailed () | failed);
			switch (flagPassed)
			{
			case Co.FlagPassed.FLAG_PASSED:
				global::Client.Logger.Debug (LogCat.PHYSICS, "flag passed: " + this.passedFlagIndex);
				this.passedFlagIndex++;
				this.SetPassedFlagCount (this.GetPassedFlagCount () + 1);
				return;
			case Co.FlagPassed.FLAG_CRASHED_LEFT:
			case Co.FlagPassed.FLAG_CRASHED_RIGHT:
				global::Client.Logger.Debug (LogCat.PHYSICS, "Skicrash: flag" + this.passedFlagIndex);
				this.SetHasCrashed (true);
				return;
			case Co.FlagPassed.FLAG_MISSED_LEFT:
			case Co.FlagPassed.FLAG_MISSED_RIGHT:
				global::Client.Logger.Debug (LogCat.PHYSICS, string.Concat (new object[]
				                                               {
					"flag missed: ",
					this.passedFlagIndex,
					" ",
					flagPassed
				}));
				if (!((ISkier)this.gameState).E ())
				{
					CameraCommand item = new CameraCommand (this.passedFlagIndex, flagPassed == Co.FlagPassed.FLAG_MISSED_LEFT);
					this.messages.Add (item);
					this.passedFlagIndex++;
					this.SetHasPenalty (true);
					this.SetDisqualified (flagPassed == Co.FlagPassed.FLAG_MISSED_LEFT);
				}
				return;
			}
		}
		
		
	}
}
