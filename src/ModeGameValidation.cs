/*
 * Replays a submitted race from a validation job in a physics RaceWorld and judges whether the
 * replay matches what the server recorded. ValidateJob parses the job's race data, rebuilds the
 * world through StartValidation and sets the Processing state. HandleRetry advances the world at a
 * raised time scale and moves to Validating once its stop conditions hold. SubmitResult checks the
 * outcome, restores the time scale and queues a SetCheckedGameCommand with the verdict. SendLogin
 * can defer the admin login, which UpdateOrdered then retries.
 */
using UnityEngine;

[ObfuscatorSkipFieldsAttribute]
[ObfuscatorSkipPropertiesAttribute]
[ObfuscatorSkipTypeAttribute]
public partial class ModeGameValidation : ModeValidation
{
	/// <summary>
	/// Actual world from physics.
	/// </summary>
	public Physics.RaceWorldBase RaceWorld;

	/// <summary>
	/// Assigned validation data.
	/// </summary>
	protected Ghosts.RaceGameData mCurrentRaceData;

	/// <summary>
	/// Time of end.
	/// </summary>
	protected float mFinalTime;

	/// <summary>
	/// Whether the current track is a parallel track.
	/// </summary>
	bool mParallelMode;

	/// <summary>
	/// persist round infos for resets
	/// </summary>
	int mRound;

	/// <summary>
	/// Can skier miss a flag or crash depening on the mode
	/// </summary>
	protected bool CanCrashOrMissFlag
	{
		// Crashes and missed flags fail a run only on a non-parallel track in GameMode.DEFAULT; a
		// parallel track or any other mode tolerates both.
		get
		{
			return mParallelMode || (CurrentGameMode != Magic.Game.Common.User.GameMode.DEFAULT);
		}
	}

	/// <summary>
	/// Ends validation and prepares result.
	/// </summary>
	public override void SubmitResult()
	{
		// HandleRetry raises the time scale to 99 while replaying, so it is set back to 1 before
		// anything else.
		Time.timeScale = 1;
		Data.Models.GetUncheckedGamesCommand.ValidationJob serverRace = currentUncheckedGames.asG[currentJobIndex];
		// The checks run in order and only the first failing one is logged: missing data, a crash,
		// a missed flag, a final time that differs from the server's asH, then RaceWorld.Tw beyond
		// the current round's LL.
		bool flag = true;
		if (mCurrentRaceData == null)
		{
			Client.Logger.b("validation failed, racedata==null", null);
			flag = false;
		}
		else if ((RaceWorld.b() as Physics.ISkier).D() == Physics.ISkier.SkierStatus.CRASHING && !CanCrashOrMissFlag)
		{
			Client.Logger.b("validation failed, nick=" + mCurrentRaceData.Entrant.awl + ", skier crashed", null);
			flag = false;
		}
		else if (RaceWorld.b().d() && !CanCrashOrMissFlag)
		{
			Client.Logger.b("validation failed, nick=" + mCurrentRaceData.Entrant.awl + ", skier missed flag", null);
			flag = false;
		}
		else if (serverRace.asH != mCurrentRaceData.TotalFinalTime())
		{
			Client.Logger.b(string.Concat("validation failed, nick=", mCurrentRaceData.Entrant.awl, ", final time does not match (server time ", serverRace.asH, ", replay time ", mCurrentRaceData.TotalFinalTime()), null);
			flag = false;
		}
		else if (RaceWorld.Tw > mCurrentRaceData.GetCurrentRound().LL)
		{
			Client.Logger.b("validation failed, nick=" + mCurrentRaceData.Entrant.awl + ", final time is wrong", null);
			flag = false;
		}
		// Rank 2 marks a passed job and -1 a failed one.
		int rank = 2;
		if (!flag)
		{
			Client.Logger.B("failed racedata: " + serverRace.asJ, null);
			rank = -1;
		}
		else
		{
			Client.Logger.B("validation succeeded, nick=" + mCurrentRaceData.Entrant.awl, null);
		}
		// In TestMode, or for a failure while KeepDisqualified is set, nothing is sent and
		// currentJobIndex stays put. Instead, rankingOffset moves one past the job's asj and the
		// state returns to RequestGames.
		if (TestMode || (rank < 0 && KeepDisqualified))
		{
			rankingOffset = serverRace.asj + 1;
			currentState = ValidationState.RequestGames;
			return;
		}
		serverRace.asK = flag;
		Data.Models.SetCheckedGameCommand command;
		// Tournament jobs (id 0 or above) are reported against the tournament; other jobs carry
		// the track id, weather and game mode instead.
		if (CurrentTournamentId > -1)
		{
			command = new Data.Models.SetCheckedGameCommand(this, CurrentTournamentId, serverRace.asi, rank, string.Empty, serverRace.asg);
		}
		else
		{
			command = new Data.Models.SetCheckedGameCommand(this, CurrentTrackId, (int)CurrentWeather, serverRace.asi, rank, string.Empty, serverRace.asg, CurrentGameMode);
		}
		currentJobIndex++;
		Client.Logger.B("2" + flag, null);
		State.ar<StateNetworkTransfer>().AddCommand(command);
		aK<StateNetworkTransfer>();
	}

	public override void StartValidation()
	{
		GameObject trackRoot = GameObject.Find("Track");
		bool canFlagsBeMissed = Client.Logger.C() != MagicBuildTarget.iPhone && Client.Logger.C() != MagicBuildTarget.Android;
		RaceWorld = new Physics.RaceWorldBase(GetUnityTrackName(), CurrentGameMode, canFlagsBeMissed);
		RaceWorld.G();
		RaceWorld.A(trackRoot);
		// A tournament job first tries the race-specific crashmap and then falls back to the
		// general one. For Unity track name Alpine, that means trackarea_Alpine_race.png and then
		// trackarea_Alpine.png; other jobs try only the second. A loaded texture replaces
		// RaceWorld.TW.Bitmap only when TW exists.
		string trackAreaPath = "Physic/CrashmapOverride/trackarea_" + GetUnityTrackName() + ".png";
		string raceTrackAreaPath = "Physic/CrashmapOverride/trackarea_" + GetUnityTrackName() + "_race.png";
		Texture2D crashmap = null;
		if (CurrentTournamentId >= 0)
		{
			Client.Logger.B(LogCat.PHYSICS, "Try loading: " + raceTrackAreaPath, null);
			crashmap = (AssetBundleManager.LoadAssetWithDependencies(this, raceTrackAreaPath, true) as Texture2D);
		}
		if (crashmap == null)
		{
			Client.Logger.B(LogCat.PHYSICS, "Try loading: " + trackAreaPath, null);
			crashmap = (AssetBundleManager.LoadAssetWithDependencies(this, trackAreaPath, true) as Texture2D);
		}
		if (crashmap != null && RaceWorld.TW != null)
		{
			Client.Logger.B(LogCat.PHYSICS, "use override crashmap texture: " + crashmap.name, null);
			RaceWorld.TW.Bitmap = crashmap;
		}
		RaceWorld.Reset();
		RaceWorld.tA = 2.0;
		RaceWorld.A(mCurrentRaceData, false);
		MuscleTestScript[] muscleScripts = RaceWorld.b().qx.transform.GetComponentsInChildren<MuscleTestScript>();
		for (int i = 0; i < muscleScripts.Length; i++)
		{
			muscleScripts[i].ForceForceAnimation = true;
		}
		Time.fixedDeltaTime = 10f;
		RaceWorld.a(true);
	}

	/// <summary>
	/// Starts this instance.
	/// </summary>
	public override void ValidateJob(Data.Models.GetUncheckedGamesCommand.ValidationJob serverRace)
	{
		// On success, the previous world is disposed before a new one is built, so every job
		// starts in a fresh RaceWorld. On a parse failure, the replay is skipped and the job goes
		// straight to Validating.
		if (Ghosts.RaceGameData.TryLoad(serverRace.asJ, out mCurrentRaceData))
		{
			// Adds a margin of 1 to the recorded total divided by 1000: a TotalFinalTime of 65432
			// gives 66.432, the limit HandleRetry compares RaceWorld.Tw against.
			mFinalTime = (float)mCurrentRaceData.TotalFinalTime() / 1000f + 1f;
			DisposeRaceWorld();
			StartValidation();
			RaceWorld.i();
			currentState = ValidationState.Processing;
		}
		else
		{
			Client.Logger.Error("could not parse racedata '" + serverRace.asJ + "', disqualifying", null);
			currentState = ValidationState.Validating;
		}
	}

	/// <summary>
	/// Deactivates this instance.
	/// </summary>
	public override void ReleaseTrack()
	{
		// The world is disposed before the Track object it was given in StartValidation is
		// destroyed.
		DisposeRaceWorld();
		Object.Destroy(GameObject.Find("Track"));
		base.ReleaseTrack();
	}

	/// <summary>
	/// Falls back to CurrentTrackName when the edition has no track of that name or its UnityTrack
	/// is empty. The result names the bundles, the scene and the crashmap paths.
	/// </summary>
	public string GetUnityTrackName()
	{
		XmlAppTrack xmlAppTrack = State.ar<GameArgumentsBase>().Edition.GetTracks().Find((XmlAppTrack t) => t.Name.Equals(CurrentTrackName));
		if (xmlAppTrack != null && !string.IsNullOrEmpty(xmlAppTrack.UnityTrack))
		{
			return xmlAppTrack.UnityTrack;
		}
		return CurrentTrackName;
	}

	public override void Activate()
	{
		base.Activate();
		Credit = 0;
		Client.Logger.B(LogCat.PHYSICS, "start loading track " + CurrentTrackName, null);
		// Bundle names are built from the Unity track name, so Alpine loads TexturesAlpine, the
		// Alpine scene and PhysicAlpine. The Skier scene loads only when no SkierScene object
		// exists yet, and Arcade loads only in MINIMODE_ARCADE.
		string unityTrackName = GetUnityTrackName();
		LoadBundle("Textures" + unityTrackName);
		LoadSceneBundle(unityTrackName, false);
		LoadBundle("Physic" + unityTrackName);
		GameObject skierScene = GameObject.Find("SkierScene");
		if (!skierScene)
		{
			LoadSceneBundle("Skier", true);
		}
		if (CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_ARCADE)
		{
			LoadSceneBundle("Arcade", true);
		}
		LoadBundle("PhysicCO");
		StateLoading stateLoading = State.ar<StateLoading>();
		if (!stateLoading.au())
		{
			d(stateLoading);
			stateLoading.RemoveParent = false;
		}
		mParallelMode = (State.ar<GameArgumentsBase>().Edition as XmlGameEdition).IsParallelTrack(CurrentTrackName);
		ModeGameRace modeGameRace = State.ar<ModeGameRace>();
		modeGameRace.CurrentTrackName = CurrentTrackName;
		modeGameRace.CurrentTrackId = CurrentTrackId;
		modeGameRace.CurrentWeather = CurrentWeather;
		modeGameRace.CurrentGameMode = CurrentGameMode;
		modeGameRace.CurrentTrackTypeIsParallel = mParallelMode;
		// The InitWorld action returns false when the Track root is missing. Otherwise it applies
		// CurrentWeather, switches off the shadow blob caster and returns true.
		AddPostLoadingAction("InitWorld", (K.PostLoadingAction)delegate
		{
			AudioListener audioListener = Client.Logger.A("Track", true);
			if (audioListener == null)
			{
				Client.Logger.Error("EnableAudioListener: listener not found in Track.", null);
			}
			GameObject trackRoot = GameObject.Find("Track");
			if (trackRoot == null)
			{
				Client.Logger.Error("track root is missing", null);
				return false;
			}
			GameObject weatherObject = GameObject.Find("Weather");
			if ((bool)weatherObject)
			{
				WeatherSwitcherBase weatherSwitcher = weatherObject.GetComponent<WeatherSwitcherBase>();
				if (weatherSwitcher != null)
				{
					weatherSwitcher.ApplyWeather(CurrentWeather, null, false);
				}
			}
			GameObject shadowBlobObject = GameObject.Find("ShadowBlob");
			if ((bool)shadowBlobObject)
			{
				ShadowBlobCaster shadowBlob = shadowBlobObject.GetComponent<ShadowBlobCaster>();
				if (shadowBlob != null)
				{
					shadowBlob.enabled = false;
				}
			}
			return true;
		});
	}

	/// <summary>
	/// re-translates and sets the admin login
	/// </summary>
	protected override void SendLogin()
	{
		base.SendLogin();
		// A transfer still running (the start's edition command) would drop a login asked for now
		// when it ends, so the login waits until it is done; the first race is replayed on the loaded
		// track and skier, so it also waits for the loading.
		loginDeferred = ((ControlNode)State.ar<StateNetworkTransfer>()).au() || ((ControlNode)State.ar<StateLoading>()).au();
		if (loginDeferred)
		{
			return;
		}
		Client.Logger.B("sending login", null);
		State.ar<StateNetworkTransfer>().Login(AdminUser, Client.Logger.B(AdminPass));
		aK<StateNetworkTransfer>();
	}

	/// <summary>
	/// Set by SendLogin; while it is true, UpdateOrdered calls SendLogin again on every update
	/// until the login is sent.
	/// </summary>
	private bool loginDeferred;

	public override void UpdateOrdered()
	{
		// SendLogin defers again while the transfer or the loading still runs.
		if (loginDeferred)
		{
			SendLogin();
		}
		base.UpdateOrdered();
	}

	public override void HandleRetry()
	{
		if (RaceWorld != null)
		{
			Time.timeScale = 99f;
			RaceWorld.Update();
			// On a parallel track, the first E() result starts round two: mRound goes from 0 to 1,
			// the race data's round index advances and the world is rebuilt. The next E() result
			// resets mRound to 0 for the next job and moves to Validating.
			if ((RaceWorld.b() as Physics.ISkier).E())
			{
				// possibly start a 2nd round on parallel tracks
				if (mParallelMode && mRound < 1)
				{
					mRound++;
					mCurrentRaceData.CurrentRoundIndex++;
					DisposeRaceWorld();
					StartValidation();
					RaceWorld.i();
					return;
				}

				mRound = 0;
				currentState = ValidationState.Validating;
			}
			// A crash, a missed flag or passing mFinalTime also end the replay early, but the
			// first two only where CanCrashOrMissFlag is false.
			if ((RaceWorld.b() as Physics.ISkier).D() == Physics.ISkier.SkierStatus.CRASHING && !CanCrashOrMissFlag)
			{
				currentState = ValidationState.Validating;
			}
			if (RaceWorld.b().d() && !CanCrashOrMissFlag)
			{
				currentState = ValidationState.Validating;
			}
			if (RaceWorld.Tw > mFinalTime)
			{
				currentState = ValidationState.Validating;
			}
		}
	}

	/// <summary>
	/// The field is nulled after E(), so the calls from ValidateJob, HandleRetry and ReleaseTrack
	/// do nothing when no world exists.
	/// </summary>
	protected void DisposeRaceWorld()
	{
		if (RaceWorld != null)
		{
			RaceWorld.E();
			RaceWorld = null;
		}
	}
}
