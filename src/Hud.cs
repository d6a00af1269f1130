/*
 * Drives an in-race heads-up display as a frame-by-frame state machine. OnRaceStart resets the
 * timers, takes a race snapshot, picks a comparison ghost and loads nicknames. UpdateOrdered then
 * counts down the starting, focus, checkpoint and message timers and returns the display to RACING
 * when one expires. Checkpoint, jump and time-gain callbacks write shared fields (checkpointInfo,
 * JumpDistance, the timers) that SetState and the frame update read. SetState toggles the
 * HudElement groups and formats player and ghost times into virtual Show hooks that subclasses
 * render. Init must run before race start, because every path reads RaceMode.
 */
using System;
using UnityEngine;
using Physics;
using Game2;
using Controls;
using Client;
using Ghosts;
using Magic.Game.Common;
using Logger = Client.Logger;

/// <summary>
/// Subclasses must assign the HudElement fields in SetupViews. The Enter methods call SetActive on
/// HudPlayer, HudGhost and HudSpeed directly, while HudAdSpeed is checked for null each time.
/// </summary>
public abstract class Hud : State
{
	[ObfuscatorSkipType]
	public enum HudState
	{
		UNINITIALIZED,
		BEFORE_STARTING,
		STARTING,
		RACING,
		PRE_CHECKPOINT,
		CHECKPOINT,
		FOCUS,
		FINISHED
	}

	/// <summary>
	/// A display group that can be switched on and off. UpdateSpeed formats speed only while
	/// HudSpeed reports itself active.
	/// </summary>
	public abstract class HudElement
	{
		public abstract bool IsActive();

		public abstract void SetActive(bool active);
	}

	/// <summary>
	/// All durations are in seconds and are decremented by DeltaTime in UpdateOrdered.
	/// </summary>
	protected const float StartingDuration = 3f;
	protected const float FocusDuration = 3f;
	protected const float JumpDisplayTime = 2.5f;
	/// <summary>
	/// UpdateCheckpointState also uses this to restore a checkpoint display that is partly elapsed.
	/// </summary>
	protected const float CheckpointDuration = 3f;
	protected const float MessageDuration = 3f;

	/// <summary>
	/// Read by ShowTime, ShowDelta and ReplaceEmptyTime to pick the text format, so it must be
	/// assigned before those run.
	/// </summary>
	public Hud.HudState CurrentState;

	/// <summary>
	/// Lets UpdateOrdered keep updating the input view while the HUD is hidden.
	/// </summary>
	public bool ForceInputViewUpdate;

	public Hud.HudElement HudAdSpeed;

	public Hud.HudElement HudGhost;

	public Hud.HudElement HudMessage;

	public Hud.HudElement HudOnlineTime;

	public Hud.HudElement HudPlayer;

	public Hud.HudElement HudSpeed;

	private GameObject hudAdsObject;

	/// <summary>
	/// Filled by ApplyBestTimeBeforeStart with the player time from GetBestTimes.
	/// </summary>
	protected int BestTime;

	/// <summary>
	/// Set by EnterPreCheckpoint and used as an index into the ghost's current-round Lj list.
	/// </summary>
	private int checkpointIndex;

	/// <summary>
	/// Set once any skier is found finished and cleared only by ResetVariables. While set,
	/// LoadGhostRecord chooses the fastest entry, or the second fastest when the fastest is the
	/// player.
	/// </summary>
	private bool anySkierFinished;

	protected float CheckpointTimer;

	private CheckpointInfo checkpointInfo;

	/// <summary>
	/// Zero while the race is paused, which freezes every timer that UpdateOrdered and UpdateJump
	/// decrement.
	/// </summary>
	protected float DeltaTime;

	protected float FocusTimer;

	protected SkierPhysic RaceSnapshot;

	protected string PlayerNickname;

	protected RaceGameData ActiveGhost;

	protected TournamentInfoRequest.RankingEntry GhostRanking;

	protected string GhostNickname;

	private float messageTimer;

	protected ElementFader InputViewComponent;

	protected bool IsHudShown;

	protected float JumpTimer;

	protected ModeGameRace RaceMode;

	private GameObject hudObject;

	protected float StartingTimer;

	/// <summary>
	/// Cleared by OnTimeGain so the countdown cannot overwrite the "+N sec" message. Set again when
	/// messageTimer runs out.
	/// </summary>
	private bool canShowCountdown;

	public abstract void SetupViews();

	/// <summary>
	/// -1 means no entry with race data was found. FindFastestGhosts recomputes this index and
	/// SecondFastestIndex.
	/// </summary>
	protected int FastestRaceIndex = -1;

	/// <summary>
	/// -1 means no jump is being displayed, and UpdateJump returns at once.
	/// </summary>
	protected int JumpDistance = -1;

	protected int SecondFastestIndex = -1;

	public int BestTimeBeforeStarting
	{
		get
		{
			return this.BestTime;
		}
	}

	public RaceGameData GhostData
	{
		get
		{
			return this.ActiveGhost;
		}
	}

	public ElementFader InputView
	{
		get
		{
			return this.InputViewComponent;
		}
	}

	public bool Visible
	{
		get
		{
			return this.IsHudShown;
		}
	}

	public override void HideAll()
	{
		this.HideAllObjects();
		// The HUD's own children are hidden before the base state hides everything else.
		base.HideAll();
	}

	public override void OnRaceStart()
	{
		base.OnRaceStart();
		// Runs first, so CurrentState is UNINITIALIZED and anySkierFinished is false. With more
		// than two entries, LoadGhostRecord therefore takes its FindOpponentIndex path here.
		// FindFastestGhosts runs after it and refreshes the indices for later calls.
		this.ResetVariables();
		if (!this.RaceMode.IsReplay)
		{
			this.UpdateInputView();
		}
		// The snapshot must be assigned before LoadNicknames, which reads its qt.Entrant.
		this.RaceSnapshot = this.RaceMode.RaceWorld.A();
		this.LoadGhostRecord(out this.ActiveGhost, out this.GhostRanking);
		this.LoadNicknames();
		this.FindFastestGhosts();
	}

	public override void HandleMessage(object message, ref bool wasHandled)
	{
		base.HandleMessage(message, ref wasHandled);
		// Shows or hides the HUD roots according to the GsGuiHide flag read from Logger.h().
		// ShowHud reactivates only the Hud object, not HudAds.
		if (message is RuntimeFlags.HudSignal)
		{
			Logger.B(LogCat.HUD, "received " + message, null);
			if (Logger.h().GsGuiHide)
			{
				this.HideHud();
			}
			else
			{
				this.ShowHud();
			}
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// Runs before the visibility check, so ForceInputViewUpdate keeps the input view updating
		// while the HUD is hidden.
		if (this.InputViewComponent != null && (this.IsHudShown || this.ForceInputViewUpdate))
		{
			this.InputViewComponent.Update();
		}
		// While hidden, none of the timers below advance; they resume where they stopped.
		if (!this.IsHudShown || this.RaceMode.RaceWorld == null)
		{
			return;
		}
		this.DeltaTime = (this.RaceMode.IsPaused ? 0f : Time.deltaTime);
		// Each timer is checked on its own, so several can expire in the same frame and each calls
		// SetState(RACING). Example: StartingTimer 0.01 and a frame of 0.016 leave -0.006, which
		// switches to RACING.
		if (this.StartingTimer > 0f)
		{
			this.StartingTimer -= this.DeltaTime;
			if (this.StartingTimer <= 0f)
			{
				this.SetState(Hud.HudState.RACING);
			}
		}
		if (this.FocusTimer > 0f)
		{
			this.FocusTimer -= this.DeltaTime;
			if (this.FocusTimer <= 0f)
			{
				this.SetState(Hud.HudState.RACING);
			}
		}
		if (this.CheckpointTimer > 0f)
		{
			this.CheckpointTimer -= this.DeltaTime;
			if (this.CheckpointTimer <= 0f)
			{
				this.SetState(Hud.HudState.RACING);
			}
		}
		if (this.messageTimer > 0f)
		{
			this.messageTimer -= this.DeltaTime;
			if (this.messageTimer < 0f)
			{
				this.HudMessage.SetActive(false);
				this.canShowCountdown = true;
			}
		}
		// CheckFinished runs before UpdatePreCheckpoint, so a ghost reload in the same frame
		// already sees the current anySkierFinished.
		this.CheckFinished();
		this.UpdateDelta();
		this.UpdatePreCheckpoint();
		this.UpdateSpeed();
		this.UpdateJump();
		// The seconds countdown is shown only in the time-attack mini mode.
		if (this.RaceMode != null && this.RaceMode.CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_TIMEATTACK)
		{
			this.UpdateCountdown();
		}
	}

	protected void CheckFinished()
	{
		// The flag is ORed across all skiers, so it stays true once any skier's D() has returned
		// FINISHED.
		foreach (SkierPhysic skier in this.RaceMode.RaceWorld.c())
		{
			this.anySkierFinished |= (((ISkier)skier).D() == ISkier.SkierStatus.FINISHED);
		}
	}

	public virtual void OnRaceEvent(DriveControls controls)
	{
	}

	public virtual void ClearHud()
	{
		this.RaceSnapshot = null;
		this.ActiveGhost = null;
		Logger.A(LogCat.HUD, "Destroying Hud");
		this.HudSpeed = null;
		this.HudPlayer = null;
		this.HudGhost = null;
		this.HudOnlineTime = null;
		this.HudMessage = null;
	}

	/// <summary>
	/// Parallel tracks hand off to ApplyParallelBestTime. Otherwise the ghost time is shown only
	/// when a ghost exists.
	/// </summary>
	public virtual void ApplyBestTimeBeforeStart()
	{
		int playerTime;
		int ghostTime;
		this.GetBestTimes(out playerTime, out ghostTime);
		this.BestTime = playerTime;
		Logger.A(LogCat.GAMEPLAY, "assigning besttime before starting: " + this.BestTime);
		if (this.RaceMode.CurrentTrackTypeIsParallel)
		{
			this.ApplyParallelBestTime();
			return;
		}
		this.ShowDelta(playerTime);
		if (this.ActiveGhost != null)
		{
			this.ShowTime(ghostTime);
		}
	}

	/// <summary>
	/// On lap 0 the delta shows zero and the ghost shows its first-round LL. On a later lap the
	/// player's TotalFinalTime is compared with the ghost's first-round LL. Without a ghost, the
	/// ghost time falls back to the player's own time.
	/// </summary>
	protected virtual void ApplyParallelBestTime()
	{
		int ghostTime = 0;
		if (this.ActiveGhost != null)
		{
			ghostTime = this.ActiveGhost.Rounds[0].LL;
		}
		if (this.RaceMode.GetCurrentLap() == 0)
		{
			this.ShowDelta(0);
			this.ShowTime(ghostTime);
			return;
		}
		int playerTime = this.RaceSnapshot.qt.TotalFinalTime();
		ghostTime = playerTime;
		if (this.ActiveGhost != null)
		{
			ghostTime = this.ActiveGhost.Rounds[0].LL;
		}
		this.ShowCheckpointTimes(playerTime, ghostTime);
	}

	protected virtual void ShowFinishedDelta()
	{
		this.ShowDelta(this.RaceSnapshot.qt.GetCurrentRound().LL);
		if (this.ActiveGhost != null)
		{
			int ghostTime = this.ActiveGhost.GetCurrentRound().LL;
			// A ghost time of 0 gives a zero difference instead of the player's full time.
			// Example: player 61500 and ghost 60000 pass +1500 to FormatLapTimeSigned.
			int difference = (ghostTime == 0) ? 0 : (this.RaceSnapshot.qt.GetCurrentRound().LL - ghostTime);
			string formattedText = ModeGameRace.FormatLapTimeSigned(difference);
			this.ShowDeltaText(formattedText);
		}
	}

	protected virtual void ShowFinishedParallelDelta()
	{
		// On lap 0 this falls back to the single-round display. Later laps compare the total final
		// times of both runs.
		if (this.RaceMode.GetCurrentLap() == 0)
		{
			this.ShowFinishedDelta();
			return;
		}
		this.ShowDelta(this.RaceSnapshot.qt.TotalFinalTime());
		if (this.ActiveGhost != null)
		{
			int ghostTime = this.ActiveGhost.TotalFinalTime();
			int difference = this.RaceSnapshot.qt.TotalFinalTime() - ghostTime;
			string formattedText = ModeGameRace.FormatLapTimeSigned(difference);
			this.ShowDeltaText(formattedText);
		}
	}

	protected virtual void ShowCheckpointDelta()
	{
		if (this.ActiveGhost != null)
		{
			int ghostTime = 0;
			// The ghost time stays 0 when checkpointIndex is past the ghost's Lj list. ShowTime
			// then shows the placeholder while in PRE_CHECKPOINT.
			if (this.checkpointIndex < this.ActiveGhost.GetCurrentRound().Lj.Count)
			{
				ghostTime = this.ActiveGhost.GetCurrentRound().Lj[this.checkpointIndex];
				// On the second parallel lane, the first round's LL is added so the ghost time is
				// cumulative like the player's.
				if (this.IsParallelSecondLane())
				{
					ghostTime += this.ActiveGhost.Rounds[0].LL;
				}
			}
			this.ShowTime(ghostTime);
		}
	}

	protected virtual void ShowStartingBestTime()
	{
		if (this.ActiveGhost != null)
		{
			this.ShowTime(this.ActiveGhost.GetCurrentRound().LL);
		}
	}

	protected virtual void ShowParallelStartingTime()
	{
		if (this.ActiveGhost != null)
		{
			// Lap 0 shows the ghost's current-round time. Later laps show its total.
			int ghostTime = (this.RaceMode.GetCurrentLap() == 0) ? this.ActiveGhost.GetCurrentRound().LL : this.ActiveGhost.TotalFinalTime();
			this.ShowTime(ghostTime);
		}
	}

	/// <summary>
	/// Caches the lookup. GameObject.Find returns only active objects, so the cached reference is
	/// what lets HideHud's deactivated object be found again. A destroyed object compares equal to
	/// null and triggers a new search.
	/// </summary>
	protected GameObject FindAdsObject()
	{
		if (this.hudAdsObject != null)
		{
			return this.hudAdsObject;
		}
		this.hudAdsObject = GameObject.Find("HudAds");
		if (this.hudAdsObject == null)
		{
			Logger.b("game object Ads Hud not found", null);
		}
		return this.hudAdsObject;
	}

	protected void GetBestTimes(out int playerTime, out int ghostTime)
	{
		ghostTime = 0;
		// Training uses the player's TotalFinalTime. When the ghost's Entrant.awl matches the
		// player's and the ghost has a positive time, the player time is replaced by the ghost's.
		// Replay leaves the ghost time at 0.
		if (this.RaceMode.IsTraining)
		{
			playerTime = this.RaceSnapshot.qt.TotalFinalTime();
			if (this.ActiveGhost != null)
			{
				ghostTime = this.ActiveGhost.TotalFinalTime();
			}
			if (ghostTime > 0 && this.ActiveGhost != null && this.ActiveGhost.Entrant.awl.Equals(this.RaceSnapshot.qt.Entrant.awl))
			{
				playerTime = ghostTime;
			}
		}
		else if (this.RaceMode.IsReplay)
		{
			playerTime = this.RaceSnapshot.qt.TotalFinalTime();
		}
		else
		{
			// Any other mode reads both times from tournament rankings. A missing ranking yields
			// 0, and the ghost time comes from GhostRanking.art.
			TournamentInfoRequest.RankingEntry ranking = this.RaceMode.RaceInfo.GetRankOfSkier(this.RaceMode.RaceWorld.a());
			playerTime = ((ranking != null) ? ranking.art : 0);
			ghostTime = ((this.ActiveGhost != null) ? this.GhostRanking.art : 0);
		}
	}

	protected void LoadGhostRecord(out RaceGameData ghost, out TournamentInfoRequest.RankingEntry ranking)
	{
		ghost = null;
		// The ranking is never left null, even when no ghost is chosen.
		ranking = new TournamentInfoRequest.RankingEntry();
		int skierId = this.RaceMode.RaceWorld.a();
		// One entry or none means no ghost. With exactly two, the ghost is whichever entry is not
		// the player's.
		if (this.RaceMode.RaceInfo.GetEntryCount() <= 1)
		{
			return;
		}
		if (this.RaceMode.RaceInfo.GetEntryCount() == 2)
		{
			RaceInfo2.RaceEntry entry = this.RaceMode.RaceInfo.GetEntry(1);
			if (entry.SkierId == skierId)
			{
				entry = this.RaceMode.RaceInfo.GetEntry(0);
			}
			ghost = entry.RaceData;
			ranking = entry.Result.arj;
			return;
		}
		if (this.anySkierFinished)
		{
			// -1 means the indices were never computed or found nothing, so they are recomputed
			// before use.
			if (this.FastestRaceIndex == -1)
			{
				this.FindFastestGhosts();
			}
			RaceInfo2.RaceEntry entry2 = this.RaceMode.RaceInfo.GetEntry(this.FastestRaceIndex);
			if (entry2.SkierId == skierId)
			{
				entry2 = this.RaceMode.RaceInfo.GetEntry(this.SecondFastestIndex);
			}
			ghost = entry2.RaceData;
			ranking = entry2.Result.arj;
			return;
		}
		// Before and during the start countdown, the fastest entry is used without checking
		// whether it is the player's.
		if (this.CurrentState == Hud.HudState.BEFORE_STARTING || this.CurrentState == Hud.HudState.STARTING)
		{
			RaceInfo2.RaceEntry entry3 = this.RaceMode.RaceInfo.GetEntry(this.FastestRaceIndex);
			ghost = entry3.RaceData;
			ranking = entry3.Result.arj;
			return;
		}
		// Mid-race the ghost follows the nearest rival by spline distance. When FindOpponentIndex
		// returns -1, ghost stays null.
		int opponentIndex = this.FindOpponentIndex();
		if (opponentIndex >= 0)
		{
			RaceInfo2.RaceEntry entry4 = this.RaceMode.RaceInfo.GetEntry(opponentIndex);
			ghost = entry4.RaceData;
			ranking = entry4.Result.arj;
		}
	}

	/// <summary>
	/// Caches the Hud root the same way FindAdsObject caches HudAds.
	/// </summary>
	protected GameObject FindHudObject()
	{
		if (this.hudObject != null)
		{
			return this.hudObject;
		}
		this.hudObject = GameObject.Find("Hud");
		if (this.hudObject == null)
		{
			Logger.b("gameobject Hud not found", null);
		}
		return this.hudObject;
	}

	public virtual void SetState(Hud.HudState aState)
	{
		// When the snapshot's E() is true, any requested state is redirected to FINISHED through
		// one recursive call.
		if (((ISkier)this.RaceSnapshot).E() && aState != Hud.HudState.FINISHED)
		{
			this.SetState(Hud.HudState.FINISHED);
			return;
		}
		Logger.A(LogCat.HUD, "Changing to state: " + aState);
		this.CurrentState = aState;
		// Entering any state marks the HUD shown. EnterBeforeStarting clears this again through
		// HideAllObjects.
		this.IsHudShown = true;
		if (this.ActiveGhost != null)
		{
			// The ghost panel is hidden first; each Enter method re-enables it as needed.
			this.HudGhost.SetActive(false);
		}
		if (this.CurrentState != Hud.HudState.FOCUS)
		{
			// Leaving FOCUS clears its timer so it cannot later force RACING from another state.
			this.FocusTimer = 0f;
		}
		switch (this.CurrentState)
		{
		case Hud.HudState.BEFORE_STARTING:
			this.EnterBeforeStarting();
			break;
		case Hud.HudState.STARTING:
			this.EnterStarting();
			break;
		case Hud.HudState.RACING:
			this.EnterRacing();
			break;
		case Hud.HudState.CHECKPOINT:
		{
			// Uses the checkpoint time from checkpointInfo.mt and the ghost's Lj entry at ms, or 0
			// when ms is out of range. The second parallel lane adds each run's first-round LL.
			// CheckpointTimer is not set here; callers set it after SetState returns.
			int ghostTime = 0;
			int playerTime = this.checkpointInfo.mt;
			if (this.ActiveGhost != null && this.checkpointInfo.ms < this.ActiveGhost.GetCurrentRound().Lj.Count)
			{
				ghostTime = this.ActiveGhost.GetCurrentRound().Lj[this.checkpointInfo.ms];
			}
			if (this.IsParallelSecondLane())
			{
				playerTime += this.RaceSnapshot.qt.Rounds[0].LL;
				if (this.ActiveGhost != null)
				{
					ghostTime += this.ActiveGhost.Rounds[0].LL;
				}
			}
			this.ShowCheckpointTimes(playerTime, ghostTime);
			break;
		}
		case Hud.HudState.PRE_CHECKPOINT:
			this.EnterPreCheckpoint(this.checkpointInfo.ms);
			break;
		case Hud.HudState.FOCUS:
			this.EnterFocus();
			break;
		case Hud.HudState.FINISHED:
			this.EnterFinished();
			break;
		}
	}

	/// <summary>
	/// Deactivates both roots but leaves IsHudShown as it is, so UpdateOrdered keeps running its
	/// timers.
	/// </summary>
	public void HideHud()
	{
		Logger.B(LogCat.HUD, "Hiding Hud", null);
		GameObject gameObject = this.FindHudObject();
		if (gameObject != null)
		{
			gameObject.SetActive(false);
		}
		GameObject adsObject = this.FindAdsObject();
		if (adsObject != null)
		{
			adsObject.SetActive(false);
		}
	}

	/// <summary>
	/// Hides the children while leaving the roots active, and clears IsHudShown. UpdateOrdered then
	/// stops after the input view step until SetState runs again.
	/// </summary>
	public virtual void HideAllObjects()
	{
		Logger.B(LogCat.HUD, "Hiding All Hud Objects", null);
		GameObject gameObject = this.FindHudObject();
		if (gameObject != null)
		{
			for (int i = 0; i < gameObject.transform.childCount; i++)
			{
				gameObject.transform.GetChild(i).gameObject.SetActive(false);
			}
		}
		GameObject adsObject = this.FindAdsObject();
		if (adsObject != null)
		{
			for (int j = 0; j < adsObject.transform.childCount; j++)
			{
				adsObject.transform.GetChild(j).gameObject.SetActive(false);
			}
		}
		this.IsHudShown = false;
	}

	public void UpdateInputView()
	{
		if (this.InputViewComponent != null)
		{
			this.InputViewComponent.ProcessFrame();
		}
	}

	public virtual void Init()
	{
		Logger.A(LogCat.HUD, "Init Hud");
		// RaceMode must be assigned before SetupViews and every later race callback.
		this.RaceMode = State.ar<ModeGameRace>();
		this.InputViewComponent = null;
		this.SetupViews();
	}

	/// <summary>
	/// A negative argument means "compute it". Both times default to the current round, or to the
	/// total on the second parallel lane.
	/// </summary>
	protected bool IsAheadOfGhost(int aPlayerTime = -1, int aGhostTime = -1)
	{
		if (aPlayerTime < 0)
		{
			aPlayerTime = this.RaceSnapshot.qt.GetCurrentRound().LL;
			if (this.IsParallelSecondLane())
			{
				aPlayerTime = this.RaceSnapshot.qt.TotalFinalTime();
			}
		}
		if (aGhostTime < 0)
		{
			aGhostTime = 0;
			if (this.ActiveGhost != null)
			{
				aGhostTime = this.ActiveGhost.GetCurrentRound().LL;
				if (this.IsParallelSecondLane())
				{
					aGhostTime = this.ActiveGhost.TotalFinalTime();
				}
			}
		}
		// The comparison direction depends on d().c(). Example: player 50000 and ghost 52000 give
		// true when it is 0 and false otherwise.
		if ((int)((ISkier)this.RaceSnapshot).d().c() == 0)
		{
			return aGhostTime >= aPlayerTime;
		}
		return aPlayerTime >= aGhostTime;
	}

	/// <summary>
	/// True on a parallel track when the lap index is 1.
	/// </summary>
	protected bool IsParallelSecondLane()
	{
		return this.RaceMode.CurrentTrackTypeIsParallel && this.RaceMode.GetCurrentLap() == 1;
	}

	public virtual void OnRaceStatus(RaceStatusEvent statusEvent)
	{
	}

	public void OnCheckpoint(CheckpointInfo aCheckpoint)
	{
		if (!this.IsHudShown)
		{
			return;
		}
		this.checkpointInfo = aCheckpoint;
		// When mT is set, only PRE_CHECKPOINT is entered with no timer. Otherwise CHECKPOINT is
		// shown for CheckpointDuration, then UpdateOrdered returns to RACING.
		if (aCheckpoint.mT)
		{
			this.SetState(Hud.HudState.PRE_CHECKPOINT);
			return;
		}
		this.SetState(Hud.HudState.CHECKPOINT);
		this.CheckpointTimer = CheckpointDuration;
	}

	/// <summary>
	/// Rebuilds the display from the current race position. It reloads the snapshot, ghost and
	/// nicknames, then chooses a state from d().J() and d().k(), each minus one.
	/// </summary>
	public void UpdateCheckpointState()
	{
		this.RaceSnapshot = this.RaceMode.RaceWorld.A();
		this.LoadGhostRecord(out this.ActiveGhost, out this.GhostRanking);
		this.LoadNicknames();
		int passed = ((ISkier)this.RaceSnapshot).d().J() - 1;
		int next = ((ISkier)this.RaceSnapshot).d().k() - 1;
		// A running start countdown wins. EnterStarting resets StartingTimer to the full 3
		// seconds.
		if (this.StartingTimer > 0f)
		{
			this.SetState(Hud.HudState.STARTING);
			return;
		}
		if (next >= 0 && next == passed + 1)
		{
			this.checkpointInfo = new CheckpointInfo(next, 0, true);
			this.SetState(Hud.HudState.PRE_CHECKPOINT);
			return;
		}
		// Lj holds milliseconds, scaled by 0.001 to compare with raceTime. Example: raceTime 42.0
		// and Lj 40500 give 1.5 s elapsed, under 3, so CHECKPOINT resumes with 1.5 s left. From 3
		// s on, FOCUS is shown instead.
		if (next >= 0 && next == passed)
		{
			float raceTime = (float)this.RaceMode.RaceWorld.D().C();
			raceTime = Mathf.Max(raceTime, 0f);
			float checkpointTime = this.RaceSnapshot.qt.GetCurrentRound().Lj[passed] * 0.001f;
			if (raceTime - checkpointTime < CheckpointDuration)
			{
				this.checkpointInfo = new CheckpointInfo(passed, this.RaceSnapshot.qt.GetCurrentRound().Lj[passed], false);
				this.SetState(Hud.HudState.CHECKPOINT);
				this.CheckpointTimer = CheckpointDuration - (raceTime - checkpointTime);
				return;
			}
			this.FocusTimer = FocusDuration;
			this.SetState(Hud.HudState.FOCUS);
			return;
		}
		else
		{
			this.FocusTimer = FocusDuration;
			this.SetState(Hud.HudState.FOCUS);
		}
	}

	/// <summary>
	/// When mV is true, JumpDistance becomes mv and the timer becomes 0, so UpdateJump reads the
	/// live distance each frame. Otherwise the last distance stays on screen for JumpDisplayTime.
	/// </summary>
	public void OnJump(HudStatusEvent aJump)
	{
		if (!this.IsHudShown)
		{
			return;
		}
		if (aJump.mV)
		{
			this.JumpDistance = (int)aJump.mv;
			this.JumpTimer = 0f;
			return;
		}
		this.JumpTimer = JumpDisplayTime;
	}

	public virtual void OnTimeGain(ScoreEvent aScore)
	{
		// mw is truncated. Example: 5.7 gives "+5 sec".
		string text = ((int)aScore.mw).ToString();
		this.ShowMessageText("+" + text + " sec");
		this.canShowCountdown = false;
	}

	public void Reset()
	{
		this.ResetVariables();
		Logger.A(LogCat.HUD, "Resetting Hud");
		this.HideAllObjects();
	}

	public virtual void OnDeactivate()
	{
		this.HideAllObjects();
	}

	public void SetPlayerVisible(bool aIsVisible)
	{
		this.HudPlayer.SetActive(aIsVisible);
		this.HudGhost.SetActive(aIsVisible);
	}

	/// <summary>
	/// Empty in the base class. isEmptyHudAds is true only for the blanked extreme-mode time.
	/// </summary>
	protected virtual void ShowMessage(string aText, bool isHud, bool isEmptyHudAds)
	{
	}

	protected virtual void ShowTime(int aTime)
	{
		// In the extreme mini mode the time stays blank until the race is finished, except in
		// replays.
		bool hideTime = this.RaceMode != null && !this.RaceMode.IsReplay && this.RaceMode.CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_EXTREME && this.CurrentState != Hud.HudState.FINISHED;
		if (hideTime)
		{
			this.ShowMessage(string.Empty, true, true);
			return;
		}
		// Duels hide the ghost time before and during the start countdown.
		if (this.RaceMode.IsDuel && !this.RaceMode.IsReplay && (this.CurrentState == Hud.HudState.BEFORE_STARTING || this.CurrentState == Hud.HudState.STARTING))
		{
			this.ShowMessage(string.Empty, true, false);
			return;
		}
		// STARTING and PRE_CHECKPOINT use the short format with isHud false. Other states use the
		// full format.
		if (this.CurrentState == Hud.HudState.STARTING || this.CurrentState == Hud.HudState.PRE_CHECKPOINT)
		{
			string text = ModeGameRace.FormatLapTimeShort(aTime);
			text = this.ReplaceEmptyTime(aTime, text);
			this.ShowMessage(text, false, false);
			return;
		}
		string text2 = ModeGameRace.FormatLapTime(aTime);
		text2 = this.ReplaceEmptyTime(aTime, text2);
		this.ShowMessage(text2, true, false);
	}

	protected virtual void ShowDeltaText(string aText)
	{
	}

	protected virtual void ShowJumpText(string aDistance)
	{
	}

	protected virtual void ShowSpeed(string aMessage)
	{
	}

	/// <summary>
	/// The base class only starts the message timer and activates HudMessage; overrides render
	/// aMessage.
	/// </summary>
	protected virtual void ShowMessageText(string aMessage)
	{
		this.messageTimer = MessageDuration;
		this.HudMessage.SetActive(true);
	}

	protected virtual void ShowDelta(int aTime)
	{
		// CHECKPOINT, FINISHED and BEFORE_STARTING show the full format with the millisecond flag
		// set. Running states show the short format.
		if (this.CurrentState == Hud.HudState.CHECKPOINT || this.CurrentState == Hud.HudState.FINISHED || this.CurrentState == Hud.HudState.BEFORE_STARTING)
		{
			this.ShowTimer(ModeGameRace.FormatLapTime(aTime), true);
			return;
		}
		this.ShowTimer(ModeGameRace.FormatLapTimeShort(aTime), false);
	}

	protected virtual void ShowTimer(string aMessage, bool aIsMilliSecondFormat)
	{
	}

	public virtual void ShowOnlineTimeText(string aMessage)
	{
	}

	protected virtual void ShowCountdownText(string aMessage)
	{
	}

	public virtual void ShowHud()
	{
		Logger.A(LogCat.HUD, "Show Hud");
		GameObject gameObject = this.FindHudObject();
		if (gameObject != null)
		{
			gameObject.SetActive(true);
		}
	}

	protected virtual void EnterBeforeStarting()
	{
		// HideAllObjects clears IsHudShown after SetState has set it, so UpdateOrdered does no
		// per-frame work in this state.
		this.HideAllObjects();
		this.HudPlayer.SetActive(true);
		this.HudGhost.SetActive(this.ActiveGhost != null);
		this.ApplyBestTimeBeforeStart();
	}

	protected virtual void ShowCheckpointTimes(int aPlayerTime, int aGhostTime)
	{
		this.HudPlayer.SetActive(true);
		this.HudGhost.SetActive(this.ActiveGhost != null);
		this.HudSpeed.SetActive(true);
		if (this.HudAdSpeed != null)
		{
			this.HudAdSpeed.SetActive(true);
		}
		if (this.ActiveGhost != null)
		{
			// A zero ghost time gives a zero delta. The delta text is produced only when a ghost
			// exists.
			int difference = (aGhostTime == 0) ? 0 : (aPlayerTime - aGhostTime);
			string formattedText = ModeGameRace.FormatLapTimeSigned(difference);
			this.ShowDeltaText(formattedText);
		}
		this.ShowDelta(aPlayerTime);
	}

	/// <summary>
	/// Hides the speed and online-time groups and shows the final comparison, using totals on
	/// parallel tracks.
	/// </summary>
	protected virtual void EnterFinished()
	{
		this.HudPlayer.SetActive(true);
		this.HudGhost.SetActive(this.ActiveGhost != null);
		this.HudSpeed.SetActive(false);
		if (this.HudAdSpeed != null)
		{
			this.HudAdSpeed.SetActive(false);
		}
		this.HudOnlineTime.SetActive(false);
		if (this.RaceMode.CurrentTrackTypeIsParallel)
		{
			this.ShowFinishedParallelDelta();
			return;
		}
		this.ShowFinishedDelta();
	}

	protected virtual void EnterFocus()
	{
		this.HudPlayer.SetActive(true);
		this.HudGhost.SetActive(false);
		this.HudSpeed.SetActive(true);
		if (this.HudAdSpeed != null)
		{
			this.HudAdSpeed.SetActive(true);
		}
		// Restarts the 3-second focus period on every entry, including when the caller already set
		// it.
		this.FocusTimer = FocusDuration;
	}

	protected virtual void EnterPreCheckpoint(int aSectionIndex)
	{
		this.HudPlayer.SetActive(true);
		this.HudGhost.SetActive(this.ActiveGhost != null);
		this.HudSpeed.SetActive(true);
		if (this.HudAdSpeed != null)
		{
			this.HudAdSpeed.SetActive(true);
		}
		// Stored so that UpdatePreCheckpoint can refresh the ghost time each frame.
		this.checkpointIndex = aSectionIndex;
		this.ShowCheckpointDelta();
	}

	protected virtual void EnterRacing()
	{
		this.HudPlayer.SetActive(true);
		this.HudGhost.SetActive(false);
		this.HudSpeed.SetActive(true);
		if (this.HudAdSpeed != null)
		{
			this.HudAdSpeed.SetActive(true);
		}
	}

	protected virtual void EnterStarting()
	{
		this.HudPlayer.SetActive(true);
		this.HudSpeed.SetActive(false);
		if (this.HudAdSpeed != null)
		{
			this.HudAdSpeed.SetActive(false);
		}
		this.HudGhost.SetActive(this.ActiveGhost != null);
		if (this.RaceMode.CurrentTrackTypeIsParallel)
		{
			this.ShowParallelStartingTime();
		}
		else
		{
			this.ShowStartingBestTime();
		}
		// Set last. ShowTime above has already seen CurrentState as STARTING and used the short
		// format.
		this.StartingTimer = StartingDuration;
	}

	protected virtual void UpdatePreCheckpoint()
	{
		if (this.CurrentState == Hud.HudState.PRE_CHECKPOINT)
		{
			// With more than two entries the ghost is reselected every frame, so the comparison
			// follows the current rival.
			if (this.RaceMode.RaceInfo.GetEntryCount() > 2)
			{
				this.LoadGhostRecord(out this.ActiveGhost, out this.GhostRanking);
			}
			this.ShowCheckpointDelta();
		}
	}

	protected virtual void UpdateJump()
	{
		if (this.JumpDistance < 0)
		{
			return;
		}
		// A positive timer holds a fixed distance, shown only above 10, until it expires and
		// JumpDistance returns to -1. A zero timer, set by OnJump, reads GetDistance live every
		// frame.
		if (this.JumpTimer > 0f)
		{
			this.JumpTimer -= this.DeltaTime;
			if (this.JumpTimer <= 0f)
			{
				this.JumpDistance = -1;
				return;
			}
			if (this.JumpDistance > 10)
			{
				string text = this.JumpDistance + " m";
				Logger.A(LogCat.HUD, "in air, distance: " + this.JumpDistance);
				this.ShowJumpText(text);
				return;
			}
		}
		else
		{
			this.JumpDistance = (int)this.RaceSnapshot.GetDistance();
			Logger.A(LogCat.HUD, "jump dist: " + this.JumpDistance);
			this.ShowJumpText(this.JumpDistance + " m");
		}
	}

	protected void UpdateSpeed()
	{
		if (this.HudSpeed.IsActive())
		{
			// Scaled by 3.6 and truncated. Example: 20.5 becomes 73.8, displayed as "73 km/h".
			int speed = (int)Mathf.Abs((float)this.RaceSnapshot.GetMaxSpeed() * 3.6f);
			string speedText = speed + " km/h";
			this.ShowSpeed(speedText);
		}
	}

	public void ShowOnlineTime(float aTime)
	{
		// Shown only at or below 300 seconds. Example: 125.7 gives 2 minutes and 5 seconds,
		// displayed as "2:05".
		if (aTime <= 300f)
		{
			int minutes = (int)aTime / 60;
			int seconds = (int)(aTime - (float)(minutes * 60));
			string message = minutes + ":" + seconds.ToString("00");
			this.HudOnlineTime.SetActive(true);
			this.ShowCountdownText(message);
		}
	}

	protected void UpdateDelta()
	{
		// Frozen in FINISHED and CHECKPOINT so the fixed times set on entry stay visible.
		if (this.CurrentState != Hud.HudState.FINISHED && this.CurrentState != Hud.HudState.CHECKPOINT)
		{
			float time = (float)((ISkier)this.RaceSnapshot).d().NY;
			time = Mathf.Max(time, 0f);
			if (this.IsParallelSecondLane())
			{
				// Example: NY of 12.345 becomes 12345. On the second lane, the first round's LL is
				// added after scaling it by 0.001.
				time += this.RaceSnapshot.qt.Rounds[0].LL * 0.001f;
			}
			this.ShowDelta((int)(time * 1000f));
		}
	}

	protected void UpdateCountdown()
	{
		if (!this.canShowCountdown)
		{
			return;
		}
		float time = (float)((ISkier)this.RaceSnapshot).d().NY;
		// Shown with one decimal only in the range from 0 up to 5, outside STARTING, and while
		// RaceWorld.B() is true. Each call restarts the message timer.
		if (this.CurrentState != Hud.HudState.STARTING && this.RaceMode.RaceWorld.B() && time >= 0f && time < 5f)
		{
			this.ShowMessageText(time.ToString("0.0"));
		}
	}

	private int FindOpponentIndex()
	{
		float best = 0f;
		float second = 0f;
		int bestIndex = -1;
		int secondIndex = -1;
		// Tracks the largest and second-largest spline distances. Example: distances 100, 250 and
		// 180 give best index 1 and second index 2.
		for (int i = 0; i < this.RaceMode.RaceWorld.c().Count; i++)
		{
			float distance = (float)this.RaceMode.RaceWorld.c()[i].GetSplineDistance();
			if (bestIndex < 0)
			{
				best = distance;
				bestIndex = 0;
			}
			else if (distance > best)
			{
				secondIndex = bestIndex;
				second = best;
				bestIndex = i;
				best = distance;
			}
			else if (secondIndex < 0 || distance > second)
			{
				second = distance;
				secondIndex = i;
			}
		}
		// If the player holds the leading distance, the runner-up is chosen; otherwise the leader.
		// A lone skier has no runner-up, so -1 is returned.
		int index = (this.RaceSnapshot.GetSplineDistance() == best) ? secondIndex : bestIndex;
		if (index < 0)
		{
			return -1;
		}
		// Maps the race-world index to a RaceInfo entry index.
		return this.RaceMode.RaceInfo.FindEntryIndex(index);
	}

	private string ReplaceEmptyTime(int aTime, string aText)
	{
		// A zero time shows the placeholder only in PRE_CHECKPOINT and CHECKPOINT.
		if (aTime == 0)
		{
			if (this.CurrentState == Hud.HudState.PRE_CHECKPOINT || this.CurrentState == Hud.HudState.CHECKPOINT)
			{
				return "--:--.---";
			}
		}
		return aText;
	}

	private void FindFastestGhosts()
	{
		this.FastestRaceIndex = -1;
		this.SecondFastestIndex = -1;
		int fastest = 0;
		int second = 0;
		int fastestIndex = -1;
		int secondIndex = -1;
		// Picks the lowest current-round LL among entries with race data; zero doubles as the
		// unset marker. Example: 65000, 62000 and 64000 give fastest index 1 and second index 2.
		for (int i = 0; i < this.RaceMode.RaceInfo.GetEntryCount(); i++)
		{
			RaceGameData ghost = this.RaceMode.RaceInfo.GetEntry(i).RaceData;
			if (ghost != null)
			{
				int time = ghost.GetCurrentRound().LL;
				if (fastest == 0 || time < fastest)
				{
					second = fastest;
					secondIndex = fastestIndex;
					fastest = time;
					fastestIndex = i;
				}
				else if (second == 0 || (time > fastest && time < second))
				{
					second = time;
					secondIndex = i;
				}
			}
		}
		// An index stays -1 when no entry qualifies.
		if (fastestIndex > -1)
		{
			this.FastestRaceIndex = fastestIndex;
		}
		if (secondIndex > -1)
		{
			this.SecondFastestIndex = secondIndex;
		}
	}

	private void ResetVariables()
	{
		// FastestRaceIndex, SecondFastestIndex, messageTimer and checkpointIndex are not reset.
		// OnRaceStart recomputes the fastest indices.
		this.CurrentState = Hud.HudState.UNINITIALIZED;
		this.FocusTimer = 0f;
		this.CheckpointTimer = 0f;
		this.StartingTimer = 0f;
		this.JumpTimer = 0f;
		this.JumpDistance = -1;
		this.anySkierFinished = false;
		this.ForceInputViewUpdate = false;
		this.canShowCountdown = true;
	}

	private void LoadNicknames()
	{
		Magic.Game.Common.Profile.XmlProfile currentProfile = State.ar<ProfileManager>().CurrentProfile;
		// The default profile shows its localized nickname. Any other profile uses the snapshot
		// entrant's awl.
		this.PlayerNickname = (currentProfile.IsDefaultProfile ? Localizer.C(currentProfile.Player.Nickname) : this.RaceSnapshot.qt.Entrant.awl);
		this.GhostNickname = string.Empty;
		if (this.ActiveGhost != null)
		{
			this.GhostNickname = this.ActiveGhost.Entrant.awl;
			// A ghost named like the offline default profile gets the localized form. With no
			// ghost, the nickname is empty.
			if (this.GhostNickname.Equals(State.ar<OfflineProfileManager>().DefaultProfile.Nickname))
			{
				this.GhostNickname = Localizer.C(this.GhostNickname);
			}
		}
	}
}
