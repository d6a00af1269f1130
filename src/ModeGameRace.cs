/*
 * Loads a ski race track with its bundles and physics world, steps that world each frame, and
 * records the player's input into per-round race data. LoadTrack reads the track, weather, race
 * type and mode from the user config, queues bundle loads and post-loading actions, creates the
 * RaceWorld and picks the initial state. EnableListener runs after loading: it starts physics on
 * the loaded "Track" object and adds decal meshes to it. StartRace or SetRaceState sets gameData,
 * which UpdateOrdered, AdvanceLap, CreateSkier and SpawnGhosts then read or extend. ResetRace and
 * ClearRaceWorld tear down the world, scene objects and per-race state, and restore the config
 * values that ApplyGhostSettings overrode for private tournaments.
 */
#pragma warning disable 109

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Magic.Game.Common.User;
using Object = UnityEngine.Object;


/// <summary>
/// Fills and reads the Current* fields, IsReplay, Credit and loading helpers that ModeRace
/// provides.
/// </summary>
public class ModeGameRace : ModeRace
{
	// reference to the physics world
	private global::Physics.RaceWorldBase raceWorld;

	// reference to the livecontrols
	private global::Physics.InputSampler liveControls;

	/// <summary>
	/// Null in replay and after ClearRaceWorld; when set, UpdateOrdered samples it each frame into
	/// the current round's KeyEvents.
	/// </summary>
	public global::Physics.InputSampler LiveControls
	{
		get { return this.liveControls; }
		protected set { this.liveControls = value; }
	}

	/// <summary>
	/// Created in LoadTrack, shut down and nulled by ClearRaceWorld; most per-frame calls first
	/// check that it is non-null and IsLoaded.
	/// </summary>
	public global::Physics.RaceWorldBase RaceWorld
	{
		get { return this.raceWorld; }
		protected set { this.raceWorld = value; }
	}

	/// <summary>
	/// SetDisable overwrites this from the game quality config on each LoadTrack; values 0 and 1
	/// turn on low materials and make shipparts destroy objects tagged DisableOnLowEndGPU.
	/// </summary>
	public ModeGameRace.GameQuality QualityLevel = ModeGameRace.GameQuality.NORMAL;

	public bool QualityUseLowMaterial = false;

	public int MultiGhostCount = 3;

	public int MultiGhostHighRange = 5;

	public int MultiGhostLowRange = 10;

	/// <summary>
	/// Set in LoadTrack from the edition; when true, the weather is forced to SUN whatever the game
	/// mode.
	/// </summary>
	public bool CurrentTrackTypeIsParallel = false;

	/// <summary>
	/// UpdateOrdered checks this every frame; HandleFatalError leaves it set while the loading
	/// state is active, so the return to the menu is tried again on later frames.
	/// </summary>
	protected bool hasFatalError = false;

	/// <summary>
	/// Set by OnApplicationPause and consumed once by UpdateOrdered, which refreshes the world
	/// textures as soon as the world is loaded.
	/// </summary>
	private bool textureDirty = false;

	/// <summary>
	/// Invoked by OnLoadingFinished only when the loading state reports failure, and cleared after
	/// every loading finish; StartDuel sets it to writeLine.
	/// </summary>
	private System.Action onLoadingFailed;

	/// <summary>
	/// StartRace uses these settings instead of fresh ones only in private tournaments; ResetRace
	/// clears them.
	/// </summary>
	public global::Ghosts.SkiSettings ForceSkiSettings = null;

	public bool SwitchToTournament = false;

	public ScriptSoundGroup SoundScriptBeep = null;

	/// <summary>
	/// ApplyGhostSettings fills this and the parameter below only outside training with multi ghost
	/// off; an unparsable mode falls back to NEXT.
	/// </summary>
	public global::Game2.GhostRequest.GhostModes SingleGhostMode;

	public string SingleGhostModeParameter = null;

	/// <summary>
	/// When set for a duel race type, LoadTrack takes gameData, the ranking and the credit from it
	/// and picks a duel start state; ResetRace clears it.
	/// </summary>
	public global::Data.Models.DuelInfo Duel = null;

	/// <summary>
	/// Copied into playerRanking when StartRace runs.
	/// </summary>
	public global::Game2.TournamentInfoRequest.RankingEntry PlayerRankingInfo = null;

	/// <summary>
	/// SpawnGhosts reads Results and adds entries, CreateSkier adds the player's entry, SetReplay
	/// clears the entries, and ResetRace clears everything.
	/// </summary>
	public global::Ghosts.RaceInfo2 RaceInfo = new global::Ghosts.RaceInfo2();

	/// <summary>
	/// The player's race data: rounds with lane index and key events, plus the current round index.
	/// It is null before StartRace or SetRaceState and after ResetRace, and AdvanceLap,
	/// GetCurrentLap, CreateSkier and SpawnGhosts use it without a null check.
	/// </summary>
	private global::Ghosts.RaceGameData gameData;

	/// <summary>
	/// Attached to the ghost entry built in CreateSkier; SetPlayerRanking and SetRaceState also
	/// replace it.
	/// </summary>
	private global::Game2.TournamentInfoRequest.RankingEntry playerRanking;

	public ModeGameRace()
	{
	}

	/// <summary>
	/// Together with SavedMultiGhost, holds the user's values while a private tournament overrides
	/// them; ApplyGhostSettings saves them and ResetRace restores them.
	/// </summary>
	private bool SavedMultiModeManual { get; set; }

	private bool SavedMultiGhost { get; set; }

	/// <summary>
	/// True for both the friend and the public duel types.
	/// </summary>
	public bool IsDuel
	{
		get
		{
			return CurrentRaceType == global::Magic.Game.Common.User.RaceType.DUEL_FRIEND || CurrentRaceType == global::Magic.Game.Common.User.RaceType.DUEL_PUBLIC;
		}
	}

	public bool IsPrivateTournament
	{
		get
		{
			return CurrentRaceType == Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT;
		}
	}

	public bool IsTraining
	{
		get
		{
			return CurrentRaceType == Magic.Game.Common.User.RaceType.TRAINING;
		}
	}

	/// <summary>A race has been started, so its data can take ski settings.</summary>
	public bool IsReady
	{
		get
		{
			return this.gameData != null;
		}
	}

	/// <summary>
	/// Leaves replay mode: the replayed skiers are removed from the world. Does nothing in live
	/// play.
	/// </summary>
	public void StopReplaying()
	{
		if (!this.IsReplay)
		{
			return;
		}
		if (this.RaceWorld != null)
		{
			// The world is reset rather than shut down, unlike in ClearRaceWorld, so it stays
			// usable for live play.
			this.RaceWorld.Reset();
		}
		this.IsReplay = false;
	}

	/// <summary>The race leaves the state it is in for the given one (a ghost watched from the start menu's ghost panel).</summary>
	public new void ChangeState(State next)
	{
		((State)this.ChildList.Last()).SwitchState(next);
	}

	/// <summary>
	/// Builds the entrant and avatar data from the current profile and creates gameData with one
	/// empty round, so round 0 exists for lane handling and for key events recorded by
	/// UpdateOrdered.
	/// </summary>
	public override void StartRace()
	{
		global::App.Ui.EntrantInfo entrant = new global::App.Ui.EntrantInfo();
		ProfileManager profileManager = State.Get<ProfileManager>();
		entrant.Name = profileManager.CurrentProfile.Player.Nickname;
		entrant.Label = State.Get<GameArgumentsBase>().Edition.Id;
		// The entrant's Version takes the player's Location, the same value RefreshProfileSettings
		// writes later.
		entrant.Version = profileManager.CurrentProfile.Player.Location;

		global::App.Automation.AppServices.Current().Refresh();

		global::Ghosts.AvatarCustomization customization = new global::Ghosts.AvatarCustomization(profileManager.CurrentProfile.Settings);

		// use the custom SkierSettings if we are in private tournament and we have forced settings
		global::Ghosts.SkiSettings settings = (this.ForceSkiSettings != null && this.IsPrivateTournament) ? this.ForceSkiSettings : new global::Ghosts.SkiSettings(CurrentGameMode, CurrentTrackName, CurrentWeather);

		int initialValue = 0;

		this.gameData = new global::Ghosts.RaceGameData(ModeRace.ConvertToDataType(CurrentRaceType), initialValue, entrant, customization, settings, CurrentGameMode);
		this.gameData.Rounds.Add(new global::Ghosts.RoundData());

		// The ranking is taken at race start, so later changes to PlayerRankingInfo do not reach
		// this race unless SetPlayerRanking is called.
		this.playerRanking = this.PlayerRankingInfo;
	}

	/// <summary>
	/// Closes the top bar if it is open and shuts down the world before the base class returns to
	/// the menu.
	/// </summary>
	public override void ReturnToMenu()
	{
		if (State.Get<StateTopBar>().IsActive())
		{
			State.Get<StateTopBar>().Close();
		}
		this.ClearRaceWorld();
		base.ReturnToMenu();
	}

	/// <summary>
	/// Also called by AdvanceLap after each lap. Beyond the base call it acts only on a loaded
	/// world: it restarts the sound emitters, clears race entries, resets the world, sets racing
	/// lines and rebuilds the live controls.
	/// </summary>
	public override void SetReplay(bool newState)
	{
		base.SetReplay(newState);

		if (this.RaceWorld == null || !this.RaceWorld.IsLoaded)
		{
			return;
		}

		SoundEmitter[] soundEmitters = UnityEngine.Object.FindObjectsOfType(typeof(SoundEmitter)) as SoundEmitter[];

		if (soundEmitters != null)
		{
			for (int i1 = 0; i1 < soundEmitters.Length; i1++)
			{
				SoundEmitter soundEmitter = soundEmitters[i1];
				soundEmitter.StartEmitting = true;
			}
		}

		this.RaceInfo.ClearEntries();
		this.RaceWorld.Reset();
		bool val1 = (State.Get<UserConfigManager>().Config as global::XmlGameUserConfig).RacingLinesVisible;
		// Racing lines show only in replay and only if the user config allows them; in live play
		// they are always hidden.
		this.SetRacingLinesVisible(newState ? val1 : false);
		// Replay never gets live controls; live play asks CreateLiveControls, which returns null
		// unless a subclass overrides it.
		this.LiveControls = newState ? null : this.CreateLiveControls();

		if (this.LiveControls == null)
		{
			// With no controls, the HUD receives a null controls object and OnLiveControlsCreated
			// is skipped.
			State.Get<Hud>().OnRaceEvent((global::Controls.DriveControls)null);
			return;
		}

		this.OnLiveControlsCreated();
	}

	/// <summary>
	/// Forwards each state change to the achievement observer, but only while that observer is
	/// active.
	/// </summary>
	protected override void OnChildStateChanged(ControlNode prev, ControlNode next)
	{
		base.OnChildStateChanged(prev, next);

		if (State.Get<AchievementObserver>().IsActive())
		{
			State.Get<AchievementObserver>().OnControlChanged(prev, next);
		}
	}

	/// <summary>
	/// Clears per-race data and the HUD, saves the user config, shuts down the world, destroys the
	/// track, HUD and arcade scene objects, and restores the private tournament overrides before
	/// the base reset.
	/// </summary>
	public override void ResetRace()
	{
		this.RaceInfo.ClearAll();
		this.Duel = null;
		this.gameData = null;
		State.Get<Hud>().ClearHud();
		// The config is saved before the private tournament restore below, so the restored
		// MultiModeManual and MultiGhost values are not part of this save.
		State.Get<UserConfigManager>().SaveConfig();
		this.ClearRaceWorld();
		this.SoundScriptBeep = null;
		this.hasFatalError = false;
		this.textureDirty = false;
		// should be already cleaned up by bundle unloading, but still doing ...
		Destroy(GameObject.Find("Track"));
		// TrackHq and the arcade symbols may not exist, so they are looked up and checked before
		// being destroyed.
		GameObject trackHq1 = GameObject.Find("TrackHq");
		if (trackHq1)
		{
			Destroy(trackHq1);
		}
		Destroy(GameObject.Find("HudScene"));
		GameObject miniModeArcade = GameObject.Find("MiniMode-Arcade-Symbols");
		if (miniModeArcade)
		{
			Destroy(miniModeArcade);
		}
		this.ForceSkiSettings = null;

		// set original values for multi / manual mode in private tournaments, because they may have been changed
		if (this.IsPrivateTournament)
		{
			// Puts back the values that ApplyGhostSettings saved before it forced manual multi
			// mode on and multi ghost off.
			XmlGameUserConfig userConfig = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
			userConfig.MultiModeManual = this.SavedMultiModeManual;
			userConfig.MultiGhost = this.SavedMultiGhost;
		}

		base.ResetRace();
	}

	/// <summary>
	/// Order matters here. SetDisable sets quality before any bundle loads, and the config fills
	/// the Current* fields used by ResolveTrackName and setBuffer. The RaceWorld is created before
	/// loading finishes, because the queued InitWorld action (EnableListener) calls into it.
	/// </summary>
	public override void LoadTrack()
	{
		base.LoadTrack();
		this.SetDisable();

		// get mode type, track name and weather

		XmlGameUserConfig config = State.Get<UserConfigManager>().Config as XmlGameUserConfig;

		// With no usable config, the method returns before creating the world or setting an
		// initial state.
		if (config == null)
		{
			global::Client.Logger.Error("corrupt user config");
			return;
		}

		this.CurrentTrackName = config.TrackName;
		this.CurrentTrackId = State.Get<GameArgumentsBase>().GetTrackIdByName(this.CurrentTrackName);
		this.CurrentWeather = (global::Magic.Game.Common.User.Weather)config.Weather;
		this.CurrentRaceType = (global::Magic.Game.Common.User.RaceType)config.RaceType;
		this.CurrentGameMode = config.GameMode;
		this.CurrentTrackTypeIsParallel = (State.Get<GameArgumentsBase>().Edition as XmlGameEdition).IsParallelTrack(this.CurrentTrackName);
		// For a duel with data, gameData and playerRanking come from the duel instead of a fresh
		// race.
		if (this.IsDuel && this.Duel != null)
		{
			this.SetRaceState(this.Duel.RaceData, this.Duel.Ranking);
			this.SetCredit(this.Duel.credit, this.Duel.turnDeadline);
		}
		// MINIMODE_EXTREMEICE forces SNOW, any other non-default mode forces SUN, and the default
		// mode keeps the configured weather.
		if (this.CurrentGameMode != global::Magic.Game.Common.User.GameMode.DEFAULT)
		{
			this.CurrentWeather = (this.CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_EXTREMEICE ? Magic.Game.Common.User.Weather.SNOW : Magic.Game.Common.User.Weather.SUN);
		}
		// for parallel tracks force sunny weather in any game mode
		if (this.CurrentTrackTypeIsParallel)
		{
			this.CurrentWeather = global::Magic.Game.Common.User.Weather.SUN;
		}
		// Stays -1 unless the race type is tournament or private tournament, which take the
		// configured id.
		this.CurrentTournamentId = -1;
		if (this.CurrentRaceType == global::Magic.Game.Common.User.RaceType.TOURNAMENT || CurrentRaceType == global::Magic.Game.Common.User.RaceType.PRIVATETOURNAMENT)
		{
			this.CurrentTournamentId = config.TournamentId;
		}
		// Must come after CurrentRaceType is set, because it branches on training and private
		// tournament.
		this.ApplyGhostSettings();

		// Any build target other than iPhone and Android counts as desktop; the flag goes to the
		// RaceWorld constructor.
		bool isDesktop = global::Client.Logger.GetBuildTarget() != MagicBuildTarget.iPhone && global::Client.Logger.GetBuildTarget() != MagicBuildTarget.Android;

		// load track, load bundle
		global::Client.Logger.Log(LogCat.PHYSICS, "start loading track = " + this.CurrentTrackName, null);
		// The resolved name, which is the edition's alternative bundle name if one exists, names
		// the track and Physic bundles and the world; setBuffer and SwitchAdMaterials still use
		// the unresolved CurrentTrackName.
		string string2 = ModeGameRace.ResolveTrackName(this.CurrentTrackName);
		this.LoadBundle("PhysicCO");
		// always load low quality
		this.LoadTrackBundle(string2, false);

		this.LoadSceneBundle("Hud", true);

		global::Client.Logger.Info(LogCat.PHYSICS, "Try loading bundle Physic" + string2);
		this.LoadBundle("Physic" + string2);

		// ski scene persists across levels
		GameObject skierScene = GameObject.Find("SkierScene");
		// An existing skier scene is kept across scene loads instead of being loaded again.
		if (!skierScene)
		{
			this.LoadSceneBundle("Skier", true);
		}
		else
		{
			Object.DontDestroyOnLoad(skierScene);
		}

		if ( CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_ARCADE )
		{
			this.LoadSceneBundle("Arcade", true);
		}

		// The loading state is added as a child only if it is not already active, for example when
		// StartDuel has added it under the parent.
		StateLoading StateLoading1 = State.Get<StateLoading>();
		if (!StateLoading1.IsActive())
		{
			this.AddChild(StateLoading1);
			StateLoading1.RemoveParent = false;
		}

		// Queued in this order: InitWorld, CookShadersEnable, CookShadersDisable, then
		// SwitchAdMaterials after setBuffer has requested the ad DLC bundles. Each action returns
		// a bool, and EnableListener returns false when no Track object is found.
		this.AddPostLoadingAction("InitWorld", new global::K.PostLoadingAction(this.EnableListener));
		this.AddPostLoadingAction("CookShadersEnable", new global::K.PostLoadingAction(this.CheckShaders));
		this.AddPostLoadingAction("CookShadersDisable", new global::K.PostLoadingAction(this.SetMaterials));

		this.setBuffer();
		this.AddPostLoadingAction("SwitchAdMaterials", new global::K.PostLoadingAction(this.SwitchAdMaterials));

		// create race world
		this.RaceWorld = new global::Physics.RaceWorldBase(string2, this.CurrentGameMode, isDesktop);

		// set initial state
		if (this.IsDuel && this.Duel != null)
		{
			// A duel replay and a live duel start in different states; every other race type
			// starts in the start menu.
			if (this.Duel.IsReplay)
			{
				this.SetInitialState<StateGameRaceStartDuelReplay>();
			}
			else
			{
				this.SetInitialState<StateGameRaceStartDuel>();
			}
		}
		else
		{
			this.SetInitialState<StateGameRaceStartMenu>();
		}
	}

	/// <summary>
	/// Loads the general Ads DLC bundle and the track-specific one ("Ads" plus the unresolved track
	/// name), each only if the DLC manager lists it.
	/// </summary>
	private void setBuffer()
	{
		string CachedAsset1;
		if (Magic_Application.DlcManager.AvailableDlcs.ContainsKey(CachedAsset1 = "Ads"))
		{
			this.LoadDlcBundle(CachedAsset1);
		}

		if (Magic_Application.DlcManager.AvailableDlcs.ContainsKey(CachedAsset1 = "Ads" + this.CurrentTrackName))
		{
			this.LoadDlcBundle(CachedAsset1);
		}
	}

	public override void OnIabChanged(object sender, ref bool success)
	{
		base.OnIabChanged(sender, ref success);

		// On an item grant, the profile-derived race data is refreshed, and the world's textures
		// too if it is loaded.
		if (sender is IabManager.ItemGrant)
		{
			this.RefreshProfileSettings();
		}
	}

	public override void OnLoadingFinished(ControlNode data)
	{
		global::StateLoading StateLoading1 = data as global::StateLoading;

		// The callback fires only on a reported failure, and it is cleared after any finish, so it
		// runs at most once per loading.
		if (StateLoading1 != null && StateLoading1.LoadingFailed && this.onLoadingFailed != null)
		{
			this.onLoadingFailed();
		}

		this.onLoadingFailed = null;
	}

	/// <summary>
	/// The world is cleared and the loading fallback is set in every case; the rest runs only if
	/// the loading state is not already active. Duel is set before play mode starts, so the next
	/// LoadTrack takes the duel branches.
	/// </summary>
	public void StartDuel(global::Data.Models.DuelInfo arg)
	{
		this.ClearRaceWorld();

		global::StateLoading State1 = State.Get<StateLoading>();
		State1.FallbackState = State.Get<StateGameMenuFriendDuel>();

		if (!State1.IsActive())
		{
			// On loading failure, writeLine sends the game back to the duel menu.
			this.onLoadingFailed = new System.Action(this.writeLine);
			this.Parent.AddChild(State1);
			State1.RemoveParent = false;
			this.Close();
			this.Duel = arg;
			State.Get<Game>().GotoPlayMode();
		}
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		State.LogEvent("menu_loadtrack");
	}

	/// <summary>
	/// Messages are ignored by this mode.
	/// </summary>
	protected override void OnMessageReceived(string message)
	{
	}

	public override void SetPaused(bool newPause)
	{
		base.SetPaused(newPause);

		// Unity sucks, don't use Audio.pause due to global flag, do it manually ...
		global::SoundEmitter[] SoundEmitter1 = UnityEngine.Object.FindObjectsOfType(typeof(global::SoundEmitter)) as SoundEmitter[];

		// Each emitter is paused individually instead of through a global audio pause.
		if (SoundEmitter1 != null)
		{
			foreach (global::SoundEmitter SoundEmitter2 in SoundEmitter1)
			{
				SoundEmitter2.SetPaused(newPause);
			}
		}

		// same thing here
		if (this.SoundScriptBeep != null)
		{
			if (newPause)
			{
				this.SoundScriptBeep.AudioSource.Pause();
			}
			else
			{
				this.SoundScriptBeep.AudioSource.Play();
			}
		}

		// Skier sounds are refreshed only when resuming, since returning from the background can
		// leave their state stale.
		if (newPause || this.RaceWorld == null)
		{
			return;
		}

		// ski sound management - if the application went to the background (only mobile platform), set the status of the skis again
		foreach (global::Physics.ISkier skier in this.RaceWorld.GetSkiers())
		{
			// Skiers without a sound service are skipped.
			if (skier.FmodService != null)
			{
				skier.FmodService.Refresh();
			}
		}
	}

	/// <summary>
	/// A pending fatal error skips all world updates for the frame. Otherwise the world steps only
	/// while it is unpaused and loaded, and the texture refresh after an application pause ignores
	/// the pause flag.
	/// </summary>
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		if (this.hasFatalError)
		{
			this.HandleFatalError();
			return;
		}

		if (!this.IsPaused && this.RaceWorld != null && this.RaceWorld.IsLoaded)
		{
			// update live controls
			if (this.LiveControls != null && this.RaceWorld.HasPlayerSkier() && (int)((global::Physics.ISkier)this.RaceWorld.GetPlayerSkier()).GetState() < 7)
			{
				// Input is recorded only while the player skier's state value is below 7, and it
				// goes into the current round's KeyEvents at the world clock time; gameData must
				// be set.
				this.LiveControls.Update(ref this.gameData.GetCurrentRound().KeyEvents, this.RaceWorld.GetClock().Time);
			}

			this.RaceWorld.Update();
		}

		if (this.textureDirty && this.RaceWorld != null && this.RaceWorld.IsLoaded)
		{
			global::Client.Logger.Log("Dirty texture, renewing", null);
			this.RaceWorld.RefreshTextures();
			this.textureDirty = false;
		}
	}

	/// <summary>
	/// Moves round 0 to the next lane only when its lane equals arg; with 4 lanes and lane 3, the
	/// result is (3+1)%4 = 0. Any other arg leaves the lane unchanged.
	/// </summary>
	public void AdvanceGhostIndex(int arg)
	{
		global::Ghosts.RoundData firstRound;
		
		firstRound = this.gameData.Rounds[0];

		if (firstRound.LaneIndex != arg)
		{
			return;
		}
	
		this.gameData.Rounds[0].LaneIndex = (this.gameData.Rounds[0].LaneIndex + 1) % this.RaceWorld.GetLaneCount();
	}

	/// <summary>
	/// Creates controls only when none exist, so repeated calls keep the same sampler.
	/// </summary>
	public virtual void EnsureLiveControls()
	{
		if (this.LiveControls == null)
		{
			this.LiveControls = this.CreateLiveControls();
		}
	}

	/// <summary>
	/// Returns null here; a subclass supplies the sampler used for live input.
	/// </summary>
	public virtual global::Physics.InputSampler CreateLiveControls()
	{
		return null;
	}

	public virtual void OnLiveControlsCreated()
	{
	}

	/// <summary>
	/// Serializes gameData with the player ranking into a ghost entry and asks the world for a
	/// non-ghost skier. A negative index is logged and adds nothing; otherwise the entry is added
	/// as the player's and achievements are told about that skier.
	/// </summary>
	public void CreateSkier()
	{
		global::Game2.GhostRequest.GhostData ghostData = new global::Game2.GhostRequest.GhostData();
		ghostData.Ranking = this.playerRanking;
		// Serialized before the skier exists, so the entry holds gameData as it stands at this
		// call.
		ghostData.SerializedRace = this.gameData.CreateSerializedString();

		int i1 = this.RaceWorld.CreateSkier(this.gameData, false);

		if (i1 < 0)
		{
			global::Client.Logger.Error("createskier failed", null);
			return;
		}

		this.RaceInfo.AddEntry(ghostData, i1, true);
		AchievementObserver state = State.Get<AchievementObserver>();
		state.OnRaceEvent(this.RaceWorld.GetSkiers()[i1]);
	}

	/// <summary>
	/// Also drops the live controls, which belong to the old world.
	/// </summary>
	protected virtual void ClearRaceWorld()
	{
		if (this.RaceWorld != null)
		{
			this.RaceWorld.Shutdown();
			this.RaceWorld = null;
		}

		this.LiveControls = null;
	}

	/// <summary>
	/// Returns to the main menu only once no loading state is active; until then the flag stays set
	/// and UpdateOrdered calls this again each frame.
	/// </summary>
	public void HandleFatalError()
	{
		StateLoading StateLoading1 = State.Get<StateLoading>();

		if (!StateLoading1.IsActive())
		{
			this.hasFatalError = false;
			global::Client.Logger.Error("FatalError, returning to MainMenu", null);
			State.Get<ModePlay>().ReturnToMenu();
		}
		else
		{
			this.hasFatalError = true;
		}
	}

	/// <summary>
	/// Steps the world on Unity's fixed timestep while it is loaded; pause is not checked here.
	/// </summary>
	public void FixedUpdate()
	{
		if (this.RaceWorld != null && this.RaceWorld.IsLoaded)
		{
			this.RaceWorld.FixedUpdate();
		}
	}

	public int GetCurrentLap()
	{
		// Returns gameData's current round index, not the number of rounds stored.
		return this.gameData.CurrentRoundIndex;
	}

	public global::Ghosts.SkiSettings GetRaceSettings()
	{
		// Returns null before a race exists.
		if (this.gameData != null)
		{
			return this.gameData.GetTrack();
		}

		return null;
	}

	/// <summary>
	/// Default maximum of 10 ghosts; subclasses may override it.
	/// </summary>
	public virtual int GetMaxGhostCount()
	{
		return 10;
	}

	protected virtual void ApplyGhostSettings()
	{
		XmlGameUserConfig config = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;

		// A single-ghost mode is read only outside training when multi ghost is off.
		if (!this.IsTraining && !config.MultiGhost)
		{
			this.SingleGhostModeParameter = config.GhostParam;
			if (!global::Client.Logger.TryParseEnum<global::Game2.GhostRequest.GhostModes>(config.GhostMode, ref this.SingleGhostMode))
			{
				this.SingleGhostMode = global::Game2.GhostRequest.GhostModes.NEXT;
			}
		}

		if (this.IsPrivateTournament)
		{
			// The user's values are saved before being overwritten, so ResetRace can restore them
			// after the private tournament.
			this.SavedMultiModeManual = config.MultiModeManual;
			config.MultiModeManual = true;
			this.SavedMultiGhost = config.MultiGhost;
			config.MultiGhost = false;
		}
	}

	/// <summary>
	/// For each result whose serialized race loads, the ghost's round index is aligned with the
	/// player's. A world skier is created only when arg1 is true, which duels always force, and the
	/// entry gets index -1 when no skier is made. Empty or unloadable results are skipped.
	/// </summary>
	public void SpawnGhosts(bool arg1)
	{
		if (this.IsDuel)
		{
			arg1 = true;
		}

		for (int i1 = 0; i1 < this.RaceInfo.Results.Count; i1++)
		{
			string string1 = this.RaceInfo.Results[i1].SerializedRace;

			if (!String.IsNullOrEmpty(string1))
			{
				global::Ghosts.RaceGameData ghostData = null;
				global::Ghosts.RaceGameData.TryLoad(string1, out ghostData);

				if (ghostData != null)
				{
					ghostData.CurrentRoundIndex = this.gameData.CurrentRoundIndex;

					int i3 = -1;

					// register bb ski
					if (arg1)
					{
						i3 = this.RaceWorld.CreateSkier(ghostData, true);
					}

					global::Ghosts.RaceInfo2.RaceEntry raceEntry = this.RaceInfo.AddEntry(this.RaceInfo.Results[i1], i3, false);
					// The entry's own race data gets the same round index as the loaded ghost.
					raceEntry.RaceData.CurrentRoundIndex = ghostData.CurrentRoundIndex;
				}
			}
		}
	}

	/// <summary>
	/// In live play, appends a round whose lane follows the current one and wraps by lane count
	/// (with 3 lanes, lane 2 becomes 0). Replay appends nothing but still advances the index, then
	/// SetReplay rebuilds the world state for the new lap.
	/// </summary>
	public void AdvanceLap()
	{
		if (!this.IsReplay)
		{
			this.gameData.Rounds.Add(new global::Ghosts.RoundData()
			{
				// GetCurrentRound is read before the index increment below, so it is the lap just
				// finished.
				LaneIndex = (this.gameData.GetCurrentRound().LaneIndex + 1) % this.RaceWorld.GetLaneCount()
			});
		}

		this.gameData.CurrentRoundIndex++;
		this.SetReplay(this.IsReplay);
	}

	public void OnApplicationPause()
	{
		if (!this.IsActive())
		{
			return;
		}
		
		// Only flags the textures; UpdateOrdered refreshes them on the next frame with a loaded
		// world.
		this.textureDirty = true;
	}

	public void FinishRaceWorld()
	{
		if (!this.IsReplay)
		{
			// Credit goes to the world only in live play; Finish runs in both cases.
			this.RaceWorld.SetCredit(this.Credit);
		}
		
		this.RaceWorld.Finish();
	}

	public void SetPlayerRanking( global::Game2.TournamentInfoRequest.RankingEntry arg)
	{
		this.RaceInfo.SetRank(arg);
		this.playerRanking = arg;
	}

	public void SetRaceSettings(global::Ghosts.SkiSettings arg)
	{
		// Once the player skier exists, settings go straight to it; before that, they are stored
		// in gameData.
		if (this.RaceWorld != null && this.RaceWorld.GetPlayerSkier() != null)
		{
			this.RaceWorld.GetPlayerSkier().SetTrackConfig(arg);
		}
		else
		{
			this.gameData.SetTrack(arg);
		}
	}

	public void SetRaceState(global::Ghosts.RaceGameData rp, global::Game2.TournamentInfoRequest.RankingEntry rank)
	{
		// Replaces the whole race data, which is how LoadTrack installs a duel's data.
		this.gameData = rp;
		this.playerRanking = rank;
	}

	/// <summary>
	/// Handles both the decal-mesh racing lines created by LoadTrackFile and any RacingLine
	/// components.
	/// </summary>
	protected virtual void SetRacingLinesVisible( bool visible)
	{
		// handle DecalMesh
		GameObject gameObject1 = GameObject.Find("RacingLines (DecalMesh)");
		
		if (gameObject1 != null)
		{
			Renderer gameController = gameObject1.GetComponent<Renderer>();
			if(gameController != null)
			{
				gameController.enabled = visible;
			}            
		}

		// handle old line script
		global::RacingLine[] racingLines = UnityEngine.Object.FindObjectsOfType(typeof(RacingLine)) as global::RacingLine[];

		if (racingLines == null || racingLines.Length == 0)
		{
			return;
		}

		foreach (global::RacingLine RacingLine1 in racingLines)
		{
			RacingLine1.enabled = visible;
		}
	}

	/// <summary>
	/// Turns a millisecond difference into signed text: -1500 gives "-1.500", 75250 gives
	/// "+1:15.250", and minutes appear only when there is at least one. Zero gets a plus sign.
	/// </summary>
	public static string FormatLapTimeSigned( int timeDiff)
	{
		// show with plus sign
		string string2 = timeDiff < 0 ? "-" : "+";
		timeDiff = (int)global::Pipes.MathUtil.Abs((double)timeDiff);

		// show float with less decimals
		float float2 = timeDiff / 1000.0f;
		int i4 = (int)(float2 / 60.0f);
		float2 -= i4 * 60;
		if (i4 > 0)
		{
			return string2 + i4 + ":" + float2.ToString("00.000");
		}
		return string2 + float2.ToString("0.000");
	}

	/// <summary>
	/// Always shows minutes: 65432 gives "1:05.432" and 500 gives "0:00.500".
	/// </summary>
	public static string FormatLapTime(int timeDiff)
	{
		float float2_1 = timeDiff / 1000.0f;
		int i4_1 = (int)(float2_1 / 60.0f);
		float2_1 -= i4_1 * 60;
		return i4_1 + ":" + float2_1.ToString("00.000");
	}

	/// <summary>
	/// Truncates to tenths instead of rounding: 65432 is 65.432 s, so 1 minute and 5.432, which
	/// becomes 5.4 and gives "1:05.4".
	/// </summary>
	public static string FormatLapTimeShort(int timeDiff)
	{
		float float2_2 = timeDiff * 0.001f;
		int i4_2 = (int)(float2_2 / 60.0f);
		float2_2 -= i4_2 * 60;
		float2_2 = ((int)(float2_2 * 10.0f)) * 0.1f;
		return i4_2 + ":" + float2_2.ToString("00.0");
	}

	/// <summary>
	/// Applies the inverted visibility to the scene first, then stores it in the config, which
	/// ResetRace saves.
	/// </summary>
	public void ToggleRacingLines()
	{
		bool bool1 = (State.Get<UserConfigManager>().Config as XmlGameUserConfig).RacingLinesVisible;
		this.SetRacingLinesVisible(!bool1);
		(State.Get<UserConfigManager>().Config as XmlGameUserConfig).RacingLinesVisible = !bool1;
	}

	/// <summary>
	/// Does nothing before a race exists; otherwise it rewrites the entrant version and avatar data
	/// from the current profile and refreshes the world if it is loaded.
	/// </summary>
	public void RefreshProfileSettings()
	{
		if (this.gameData == null)
		{
			return;
		}

		int i1 = State.Get<ProfileManager>().CurrentProfile.Player.Location;
		this.gameData.Entrant.Version = i1;

		global::Ghosts.AvatarCustomization Config1 = new global::Ghosts.AvatarCustomization(State.Get<ProfileManager>().CurrentProfile.Settings);
		this.gameData.TimeInfo = Config1;

		if (this.RaceWorld != null && this.RaceWorld.IsLoaded)
		{
			this.RaceWorld.RefreshTextures();
			this.RaceWorld.ApplyProfileSettings();
		}
	}

	/// <summary>
	/// Adds an empty racing-lines decal mesh (500 vertices, 500 triangles) under the track;
	/// SetRacingLinesVisible finds it by this exact name.
	/// </summary>
	private void LoadTrackFile(GameObject track)
	{
		// DecalMesh
		GameObject gameObject1 = new GameObject("RacingLines (DecalMesh)");
		gameObject1.transform.parent = track.transform;
		DecalMesh DecalMesh1 = gameObject1.AddComponent<DecalMesh>();
		DecalMesh1.MaxVertexCount = 500;
		DecalMesh1.MaxTriangles = 500;
	}

	/// <summary>
	/// Shadow blob decal mesh with smaller limits: 40 vertices and 20 triangles.
	/// </summary>
	private void AddShadowBlob(GameObject track)
	{
		// DecalMesh
		GameObject ladderSet1 = new GameObject("ShadowBlobs (DecalMesh)");
		ladderSet1.transform.parent = track.transform;
		global::DecalMesh DecalMesh1 = ladderSet1.AddComponent<DecalMesh>();
		DecalMesh1.MaxVertexCount = 40;
		DecalMesh1.MaxTriangles = 20;
	}

	/// <summary>
	/// Skier track decal mesh with the same 500/500 limits as the racing lines.
	/// </summary>
	private void RenamedFrom(GameObject track)
	{
		// DecalMesh
		GameObject ladderSet1 = new GameObject("SkierTracks (DecalMesh)");
		ladderSet1.transform.parent = track.transform;
		global::DecalMesh DecalMesh1 = ladderSet1.AddComponent<DecalMesh>();
		DecalMesh1.MaxVertexCount = 500;
		DecalMesh1.MaxTriangles = 500;
	}

	/// <summary>
	/// Destroys the shader previews in every ShaderDatabase found; returns true in every case.
	/// </summary>
	private bool SetMaterials()
	{
		ShaderDatabase[] shaderDatabases = UnityEngine.Object.FindObjectsOfType(typeof(ShaderDatabase)) as ShaderDatabase[];
		if (shaderDatabases == null || shaderDatabases.Length == 0)
		{
			// ignore
			return true;
		}
		
		foreach (ShaderDatabase ShaderDatabase1 in shaderDatabases)
		{
			ShaderDatabase1.DestroyPreviews();
		}

		return true;
	}

	/// <summary>
	/// Creates shader previews in every ShaderDatabase found; returns true in every case.
	/// </summary>
	private bool CheckShaders()
	{
		ShaderDatabase[] shaderDatabases = UnityEngine.Object.FindObjectsOfType(typeof(ShaderDatabase)) as ShaderDatabase[];
		if (shaderDatabases == null || shaderDatabases.Length == 0)
		{
			// ignore
			return true;
		}
		
		foreach (ShaderDatabase ShaderDatabase1 in shaderDatabases)
		{
			ShaderDatabase1.CreatePreviews();
		}

		return true;
	}

	/// <summary>
	/// Uses the same two ad bundle names that setBuffer loads.
	/// </summary>
	public bool SwitchAdMaterials()
	{
		AdMaterialSwitcher.SwitchMaterials(this, "Ads", "Ads" + this.CurrentTrackName);
		return true;
	}

	// update graphics settings
	private void SetDisable()
	{
		// Defaults apply when the game quality is not an XmlGameQuality.
		this.QualityLevel = ModeGameRace.GameQuality.NORMAL;
		this.QualityUseLowMaterial = false;

		int i1_1 = -1;
		// With no quality config, the frame rate is capped at 41 on Android and -1 elsewhere, and
		// the low-material setting stays -1.
		int i1_2 = (Application.platform == RuntimePlatform.Android) ? 41 : -1;

		XmlGameQuality gameQuality = MagicGame.Quality as XmlGameQuality;

		if (gameQuality != null)
		{
			this.QualityLevel = (ModeGameRace.GameQuality)gameQuality.Level;
			i1_2 = gameQuality.FpsLimit;
			i1_1 = gameQuality.UseLowMaterial;
		}

		global::Client.Logger.Log(LogCat.PHYSICS, "HW: quality=" + this.QualityLevel, null);
		global::Client.Logger.Log(LogCat.PHYSICS, "HW: fpsLimit=" + i1_2, null);
		global::Client.Logger.Log(LogCat.PHYSICS, "HW: useLowMaterial=" + i1_1, null);

		Application.targetFrameRate = i1_2;

		// low quality material enabled anyway?
		if ((int)this.QualityLevel <= 1) // QUALITY_LEVEL_LOW_GPU
		{
			// Low and lowest quality levels turn low materials on unless the explicit setting
			// below says otherwise.
			this.QualityUseLowMaterial = true;
		}

		// - 1 = AutoQuality will let the program determine lowMate
		// - 0 = Off / High Quality
		// - 1 = On / Low Quality
		if (i1_1 > -1)
		{
			// An explicit setting wins over the level rule: LOW_GPU with UseLowMaterial 0 ends
			// with low material off.
			this.QualityUseLowMaterial = (i1_1 == 1);
		}
	}

	/// <summary>
	/// Finds the edition track whose Name equals the given name exactly; if it has a non-empty
	/// UnityTrack, that name is returned, otherwise the input is returned unchanged.
	/// </summary>
	public static string ResolveTrackName(string TrackName)
	{
		XmlAppTrack trackInfo;
		TrackNameMatcher TrackName_1 = new TrackNameMatcher();
		TrackName_1.TrackName = TrackName;
		trackInfo = State.Get<GameArgumentsBase>().Edition.GetTracks().Find(new Predicate<XmlAppTrack>(TrackName_1.MatchesTrackName));

		// return alternative bundle name if it exists
		if (trackInfo != null && !String.IsNullOrEmpty(trackInfo.UnityTrack))
		{
			return trackInfo.UnityTrack;
		}

		return TrackName_1.TrackName;
	}

	/// <summary>
	/// First post-loading action. It switches the audio listener from menu to track, needs the
	/// Track object, applies weather and quality cleanup, starts physics, applies an optional
	/// crashmap, adds the decal meshes and frees unused assets.
	/// </summary>
	private bool EnableListener()
	{
		global::Client.Logger.EnableAudioListener("Menu", false);
		AudioListener listener = global::Client.Logger.EnableAudioListener("Track", true);
		
		if (listener == null)
		{
			// A missing listener is only logged; setup continues.
			global::Client.Logger.Error("EnableAudioListener: listener not found in Track.", null);
		}

		GameObject track1 = GameObject.Find("Track");

		if (track1 == null)
		{
			global::Client.Logger.Error("track root is missing", null);
			return false;
		}

		// Runs before the weather switch and physics start, so low-end objects are gone before the
		// world uses the track.
		this.shipparts(track1);

		GameObject weatherObject = GameObject.Find("Weather");
		if (weatherObject != null)
		{
			global::WeatherSwitcherBase weatherSwitcher = weatherObject.GetComponent<WeatherSwitcherBase>();
			if (weatherSwitcher != null)
			{
				// remove not selected weather
				weatherSwitcher.ApplyWeather(this.CurrentWeather, this.QualityLevel, false);
			}
		}

		// HUD init comes after the HudScene bundle has loaded and the weather has been applied.
		State.Get<Hud>().Init();

		GameObject getList = GameObject.Find("Startbeep");
		if (getList != null)
		{
			this.SoundScriptBeep = getList.GetComponent<ScriptSoundGroup>();
		}

		// load physics, track
		string string3_1 = ModeGameRace.ResolveTrackName(this.CurrentTrackName);

		// notify world that it can release its current track physics
		this.RaceWorld.ReleasePhysics();
		// The Physic bundle is unloaded right after the world releases its physics and before
		// StartPhysics uses the track object.
		State.Get<AssetBundleManager>().UnloadBundle2("Physic" + string3_1);

		// start physics
		this.RaceWorld.StartPhysics(track1);

		// OPTIONAL: set custom level crashmap
		string string2 = "Physic/CrashmapOverride/trackarea_" + string3_1 + ".png";
		string string1 = "Physic/CrashmapOverride/trackarea_" + string3_1 + "_race.png";
		Texture2D texture2D2 = null;
		if (this.CurrentRaceType == global::Magic.Game.Common.User.RaceType.TOURNAMENT)
		{
			// first try to load the tournament specific override
			global::Client.Logger.Log(LogCat.PHYSICS, "Try loading: " + string1, null);
			texture2D2 = AssetBundleManager.LoadAssetWithDependencies(this, string1, true) as Texture2D;
		}
		// For track X, a tournament first tries trackarea_X_race.png, then trackarea_X.png; other
		// race types try only the second one. A texture is applied only if the world has a
		// GcWorld.
		if (texture2D2 == null)
		{
			global::Client.Logger.Log(LogCat.PHYSICS, "Try loading: " + string2, null);
			texture2D2 = AssetBundleManager.LoadAssetWithDependencies(this, string2, true) as Texture2D;
		}
		if (texture2D2 != null && this.RaceWorld.GcWorld != null)
		{
			global::Client.Logger.Log(LogCat.PHYSICS, "use override crashmap texture: " + texture2D2.name, null);
			this.RaceWorld.GcWorld.Bitmap = texture2D2;
		}
	
		// Tries three object names in turn and destroys the first one found.
		if(this.CurrentGameMode == global::Magic.Game.Common.User.GameMode.MINIMODE_ROWDY)
		{
			GameObject flags1 = GameObject.Find("Flags");

			if (flags1 == null)
			{
				flags1 = GameObject.Find("flags");
				if (flags1 == null)
				{
					flags1 = GameObject.Find("flag_prefabs");
				}
			}
			
			if( flags1 != null )
			{
				Destroy(flags1);
			}
		}

		// disable shadows on the world
		GameObject world1 = GameObject.Find("world");
		if (world1 != null && world1.GetComponent<Renderer>() != null)
		{
			world1.GetComponent<Renderer>().receiveShadows = false;
		}

		// add custom (dynamic) track components
		this.LoadTrackFile(track1);
		// Decal meshes are added after physics start, as children of the track root.
		this.AddShadowBlob(track1);
		this.RenamedFrom(track1);

		// no asset but static data has been loaded
		AssetBundleManager.ReleaseUnusedAssets();
		// Cleanup runs last, after the Physic bundle and the removed objects have been released.
		GC.Collect();
		Resources.UnloadUnusedAssets();

		return true;
	}

	/// <summary>
	/// Applies only to qualifying races. It looks for the current track's non-qualifier activation
	/// entry and sets SwitchToTournament when that track is activated and its competition rank is
	/// active. A missing entry, rank table or rank returns false without changing
	/// SwitchToTournament; other race types clear it.
	/// </summary>
	public bool CheckSwitchToTournament()
	{
		if (this.CurrentRaceType == global::Magic.Game.Common.User.RaceType.QUALIFYING)
		{
			List<XmlTrackActivatorEntry> XmlTrackActivatorEntryList1 = State.Get<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks.ToList();
			XmlTrackActivatorEntry XmlTrackActivatorEntry1 = XmlTrackActivatorEntryList1.Find(new Predicate<XmlTrackActivatorEntry>(this.writeLine));

			if (XmlTrackActivatorEntry1 == null)
			{
				return false;
			}

			bool isActivated = State.Get<StateGameMenuActivateTracks>().IsActivated(XmlTrackActivatorEntry1);

			Dictionary<int, global::Data.Models.CompetitionRank> competitionRanks = State.Get<GameDataManager>().CompetitionRanks;

			if(competitionRanks == null)
			{
				return false;
			}
			
			global::Data.Models.CompetitionRank competitionRank;
			competitionRanks.TryGetValue(XmlTrackActivatorEntry1.Id, out competitionRank);

			if (competitionRank == null)
			{
				return false;
			}

			this.SwitchToTournament = isActivated && competitionRank.IsActive;
		}
		else
		{
			this.SwitchToTournament = false;
		}

		return this.SwitchToTournament;
	}

	private void shipparts(GameObject track)
	{
		// Values 0 and 1 count as low-end, matching the rule in SetDisable.
		if ((int)this.QualityLevel <= 1) // QUALITY_LEVEL_LOW_GPU
		{
			GameObject[] lowEndObjects = GameObject.FindGameObjectsWithTag("DisableOnLowEndGPU");

			if (lowEndObjects != null)
			{
				foreach (GameObject go in lowEndObjects)
				{
					Destroy(go);
				}
			}
		}
	}

	/// <summary>
	/// Makes ModeGameMenu the next state, pointed at the duel menu, and adds the loading state as a
	/// child of this mode.
	/// </summary>
	private void writeLine()
	{
		State.Get<ModeGameMenu>().SetNextState(State.Get<StateGameMenuDuel>());
		base.SetNextState(State.Get<ModeGameMenu>());

		StateLoading StateLoading1 = State.Get<StateLoading>();
		this.AddChild(StateLoading1);
		StateLoading1.RemoveParent = false;
	}

	/// <summary>
	/// Predicate for CheckSwitchToTournament: a non-qualifier entry whose TrackId matches the
	/// current track id.
	/// </summary>
	private bool writeLine(XmlTrackActivatorEntry cur)
	{
		return !cur.IsQualifier && cur.TrackId == this.CurrentTrackId;
	}

	/// <summary>
	/// Holds the name for the Find predicate in ResolveTrackName; the match uses string.Equals, so
	/// it is exact and case-sensitive.
	/// </summary>
	private sealed class TrackNameMatcher
	{
		internal string TrackName;
		public TrackNameMatcher()
		{
		}

		internal bool MatchesTrackName(XmlAppTrack trackInfo)
		{
			return trackInfo.Name.Equals(this.TrackName);
		}
	}

	/// <summary>
	/// The integer order matters, because SetDisable and shipparts treat values up to 1 as low-end.
	/// </summary>
	[ObfuscatorSkipTypeAttribute]
	public enum GameQuality : int
	{
		LOW_GPU_CPU = 0,
		LOW_GPU = 1,
		NORMAL = 2,
		HIGH_GPU = 3,
	}
}
