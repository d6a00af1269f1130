using System.Collections.Generic;
using AchievementsAndAds;
using Controls;
using Ghosts;
using J;
using Magic.Game.Common.User;
using RuntimeFlags;
using Runtime.Splines;
using UnityEngine;

namespace Physics
{
	/// <summary>
	/// The race world: the track's lanes and flags, the skiers (the player and the ghosts), the
	/// physics clock that steps them, and the race camera. The mode drives it each frame with
	/// Update; the physics runs in fixed steps that catch up with the frame time.
	/// </summary>
	public class RaceWorldBase
	{
		public const double StepSeconds = 0.01;
		private const int SplineSamples = 200;
		private const int MaxStepsPerFrame = 10000;

		private readonly string trackName;
		private readonly GameMode gameMode;
		private readonly bool canFlagsBeMissed;
		private readonly IClock clock = new FixedClock( StepSeconds );
		private readonly List<SkierPhysic> skiers = new List<SkierPhysic>();
		private readonly List<DuelContext> laneSplines = new List<DuelContext>();
		private readonly SkierModelSet skierModels = new SkierModelSet();
		private readonly List<GameObject> ownModels = new List<GameObject>();
		private PhysicFlags flags;
		private CollisionLayers layers = new CollisionLayers( null );
		private GameObject track;
		private GameObject raceCamera;
		private GameObject targetCamera;
		private CameraTypes.CameraType cameraType = CameraTypes.CameraType.CAM_THIRD_PERSON;
		private RaceGameData lastRaceData;
		private int playerIndex = -1;
		private int credit;
		private double pendingTime;
		private bool loaded;
		private bool active;
		private bool running;
		private bool finishRequested;
		private bool completed;

		public readonly LaneTable<Transform> FinishTargets = new LaneTable<Transform>();
		public readonly LaneTable<List<DuelContext>> RouteSegments = new LaneTable<List<DuelContext>>();

		/// <summary>The spline distance where the run starts.</summary>
		public double TrackStart;

		/// <summary>How many seconds of race time one second of frame time runs.</summary>
		public double ReplaySpeed = 1.0;

		public RaceWorldBase( string trackName, GameMode gameMode, bool canFlagsBeMissed )
		{
			this.trackName = trackName;
			this.gameMode = gameMode;
			this.canFlagsBeMissed = canFlagsBeMissed;
			GcWorld = new CrashArea();
		}

		public bool IsLoaded
		{
			get { return loaded; }
		}

		public bool IsDone
		{
			get { return loaded; }
		}

		public bool Tz
		{
			get { return IsDone; }
		}

		public bool CompletedRace
		{
			get { return completed; }
		}

		public CrashArea GcWorld { get; private set; }

		public CrashArea TW
		{
			get { return GcWorld; }
		}

		public SkierModelSet SkierModels
		{
			get { return skierModels; }
		}

		public GameObject RaceCamera
		{
			get { return raceCamera; }
		}

		public GameObject Camera
		{
			get { return raceCamera; }
		}

		public GameObject TargetCamera
		{
			get { return targetCamera; }
		}

		public GameObject Ty
		{
			get { return TargetCamera; }
		}

		/// <summary>The player's model, or the first model of the skier scene before there is a player.</summary>
		public GameObject DiverNode
		{
			get { return HasPlayerSkier() ? GetPlayerSkier().qx : skierModels.GetModel( 0 ); }
		}

		/// <summary>The player's split points (the flag distances of its mini mode).</summary>
		public List<double> Tv
		{
			get
			{
				SkierPhysic player = GetPlayerSkier();
				return player != null && player.GetMiniMode().flagTimes != null ? player.GetMiniMode().flagTimes : new List<double>();
			}
		}

		/// <summary>Race time in seconds.</summary>
		public double Tw
		{
			get { return clock.GetTime(); }
		}

		public double tA
		{
			set { ReplaySpeed = value; }
		}

		/// <summary>The track object of the given lane: "Flags0" or, for lane 0, "Flags".</summary>
		public static GameObject A( string name, int index )
		{
			GameObject found = GameObject.Find( name + index );
			if ( found == null && index == 0 )
			{
				found = GameObject.Find( name );
			}
			return found;
		}

		/// <summary>Builds the track physics: lanes, flags, finish targets, route segments, layers, cameras.</summary>
		public void StartPhysics( GameObject trackRoot )
		{
			ReleasePhysics();
			track = trackRoot;
			layers = new CollisionLayers( trackRoot );
			skierModels.Load();

			List<DuelContext> routes = new List<DuelContext>();
			foreach ( SplineSetup spline in trackRoot.GetComponentsInChildren<SplineSetup>() )
			{
				DuelContext path = Sample( spline );
				if ( spline.name.StartsWith( "Route" ) )
				{
					routes.Add( path );
				}
				else
				{
					laneSplines.Add( path );
				}
			}

			// A lane the track gives as a chain of points ("Lane0", "Lane1", ...: its children in order).
			for ( Transform lanePoints = trackRoot.transform.Find( "Lane0" ); lanePoints != null; lanePoints = trackRoot.transform.Find( "Lane" + laneSplines.Count ) )
			{
				List<DoubleVector3> points = new List<DoubleVector3>();
				for ( int i = 0; i < lanePoints.childCount; i++ )
				{
					points.Add( new DoubleVector3( lanePoints.GetChild( i ).position ) );
				}
				laneSplines.Add( new DuelContext( points ) );
			}

			// The ground: each box of the track's collision layer ("trackColl"), as large as its scale, of
			// material 0 (the skiers' area; 1 is an obstacle).
			Transform ground = trackRoot.transform.Find( "trackColl" );
			for ( int i = 0; ground != null && i < ground.childCount; i++ )
			{
				Transform box = ground.GetChild( i );
				TrackCollider collider = clock.CreateCollider( clock.CreateShape( new DoubleVector3( box.lossyScale ) ), true, true );
				collider.SetPose( new DoubleVector3( box.position ), new Orientation( box.rotation ) );
				collider.A( new JK( 0, 1.0 ) );
				clock.Add( collider );
			}

			flags = new PhysicFlags( clock, trackName, laneSplines, true );
			if ( flags.LoadOrRegenerate() )
			{
				flags.InitializeLanes();
			}

			TrackEndpoints endpoints = new TrackEndpoints();
			endpoints.LoadEndPoints();
			for ( int lane = 0; lane < laneSplines.Count; lane++ )
			{
				FinishTargets.Add( endpoints.GetEndPoint( lane ) );
				RouteSegments.Add( routes );
			}

			GameObject start = GameObject.Find( "StartPosition" );
			TrackStart = start != null && laneSplines.Count > 0 ? laneSplines[0].a( new DoubleVector3( start.transform.position ), false ) : 0.0;

			raceCamera = GameObject.Find( "RaceCamera" );
			if ( raceCamera == null )
			{
				raceCamera = new GameObject( "RaceCamera" );
			}
			targetCamera = GameObject.Find( "TargetCamera" );
			if ( targetCamera == null )
			{
				targetCamera = raceCamera;
			}

			loaded = true;
		}

		public void A( GameObject trackRoot )
		{
			StartPhysics( trackRoot );
		}

		/// <summary>Lets go of the current track physics before a track is (re)built.</summary>
		public void ReleasePhysics()
		{
			loaded = false;
			flags = null;
			laneSplines.Clear();
			FinishTargets.Clear();
			RouteSegments.Clear();
		}

		public void G()
		{
			ReleasePhysics();
		}

		/// <summary>Removes every skier and sets the clock back to the start.</summary>
		public void Reset()
		{
			foreach ( SkierPhysic skier in skiers )
			{
				skier.Cleanup();
			}
			skiers.Clear();
			playerIndex = -1;
			clock.Step = 0;
			pendingTime = 0.0;
			running = false;
			completed = false;
		}

		/// <summary>
		/// Adds a skier for the race data on its lane and places it at the start. Ghosts replay
		/// their recorded keys; the player's keys are recorded into its data by the live controls.
		/// Returns the skier's index, or -1 when the track has no lanes.
		/// </summary>
		public int CreateSkier( RaceGameData data, bool isGhost )
		{
			if ( !loaded || laneSplines.Count == 0 )
			{
				return -1;
			}

			ModeGameRace mode = State.Get<ModeGameRace>();
			int lane = data.GetCurrentRound().LaneIndex % laneSplines.Count;
			DuelContext spline = laneSplines[lane];

			MiniMode miniMode = MiniMode.Create( gameMode, clock, mode.RaceInfo, isGhost || mode.IsReplay, trackName, spline );
			miniMode.flags = flags != null && flags.Lanes[lane].Pairs != null ? flags.Lanes[lane].Pairs : new List<Co>();
			miniMode.flagTimes = new List<double>();
			foreach ( Co flag in miniMode.flags )
			{
				miniMode.flagTimes.Add( flag.mz );
			}
			// The run ends at the lane's finish point, past its last gate.
			Transform finish = FinishTargets.Get( lane );
			if ( finish != null )
			{
				miniMode.flagTimes.Add( spline.a( new DoubleVector3( finish.position ), false ) );
			}
			miniMode.requiredLaps = GetNumLaps();
			miniMode.rewindAllowed = canFlagsBeMissed;

			XmlAppTrack trackInfo = State.Get<GameArgumentsBase>().Edition.GetTracks().Find( t => t.Name == mode.CurrentTrackName );
			string name = isGhost ? "Ghost" + skiers.Count : "Player";
			SkierPhysic skier = new SkierPhysic( name, trackName, clock, data, mode.CurrentWeather, miniMode, this, !isGhost,
			                                     trackInfo != null ? trackInfo.Airfrictions : null,
			                                     gameMode == GameMode.MINIMODE_LASTDOWNSWING );
			skier.trackSpline = spline;
			skier.Prepare( !isGhost );
			skier.BeamToStart();

			skiers.Add( skier );
			if ( !isGhost )
			{
				playerIndex = skiers.Count - 1;
			}
			return skiers.Count - 1;
		}

		public void A( RaceGameData data, bool isGhost )
		{
			CreateSkier( data, isGhost );
		}

		/// <summary>A model for a new skier: a free model of the skier scene, a copy of the first one, or a bare object.</summary>
		public GameObject CreateSkierModel( string name )
		{
			GameObject template = skierModels.GetModel( 0 );
			GameObject model;
			if ( template == null )
			{
				model = new GameObject( name );
			}
			else if ( skiers.Count == 0 && !ownModels.Contains( template ) )
			{
				model = template;
			}
			else
			{
				model = (GameObject) Object.Instantiate( template );
				model.name = name;
			}
			ownModels.Add( model );
			return model;
		}

		/// <summary>Copies are destroyed; the scene's own model stays.</summary>
		public void ReleaseSkierModel( GameObject model )
		{
			ownModels.Remove( model );
			if ( model != skierModels.GetModel( 0 ) )
			{
				Object.Destroy( model );
			}
		}

		public void SetActive( bool value )
		{
			active = value;
		}

		public void a( bool value )
		{
			SetActive( value );
		}

		/// <summary>Starts the race: the clock runs from zero and every skier starts.</summary>
		public void Start()
		{
			clock.Step = 0;
			pendingTime = 0.0;
			completed = false;
			running = true;
			foreach ( SkierPhysic skier in skiers )
			{
				skier.Start();
			}
		}

		public void i()
		{
			Start();
		}

		public bool IsRunning()
		{
			return running;
		}

		public bool B()
		{
			return IsRunning();
		}

		/// <summary>From now on the race is complete once the player has finished.</summary>
		public void Finish()
		{
			finishRequested = true;
		}

		public void RemoveRaceFinishRequest()
		{
			finishRequested = false;
		}

		/// <summary>The credit goes into the player's run and seeds its board.</summary>
		public void SetCredit( int value )
		{
			credit = value;
			if ( HasPlayerSkier() )
			{
				GetPlayerSkier().SetWeatherIndex( credit );
			}
		}

		/// <summary>Runs the physics up to the frame's time, then moves the skiers' models and the camera.</summary>
		public void Update()
		{
			if ( !loaded || !active )
			{
				return;
			}

			if ( running )
			{
				pendingTime += Time.deltaTime * ReplaySpeed;
				RunPendingSteps();
			}

			double alpha = pendingTime / StepSeconds;
			foreach ( SkierPhysic skier in skiers )
			{
				skier.Step( alpha, Time.deltaTime );
			}
			UpdateCamera( alpha );
		}

		/// <summary>Runs the steps that are already due, without adding frame time.</summary>
		public void FixedUpdate()
		{
			if ( loaded && active && running )
			{
				RunPendingSteps();
			}
		}

		private void RunPendingSteps()
		{
			int steps = 0;
			while ( pendingTime >= StepSeconds && steps < MaxStepsPerFrame )
			{
				pendingTime -= StepSeconds;
				steps++;
				foreach ( SkierPhysic skier in skiers )
				{
					skier.Advance();
					skier.UpdatePhysics();
					skier.CheckAsyncPhysics();
				}
				clock.Step = clock.Step + 1;

				if ( finishRequested && HasPlayerSkier() && GetPlayerSkier().IsFinished() )
				{
					completed = true;
				}
			}
		}

		/// <summary>First person sits at the rig; third person and replay look from behind and above.</summary>
		private void UpdateCamera( double alpha )
		{
			SkierPhysic skier = GetActiveSkier();
			if ( skier == null || raceCamera == null )
			{
				return;
			}

			Vector3 rig = skier.CameraPose.GetPosition( alpha ).Real();
			Vector3 target = skier.CameraTarget.GetPosition( alpha ).Real();
			Quaternion heading = skier.RootPose.GetRotation( alpha ).Real();

			if ( cameraType == CameraTypes.CameraType.CAM_FIRST_PERSON )
			{
				raceCamera.transform.position = rig;
				raceCamera.transform.rotation = heading;
				return;
			}

			Vector3 eye = target - heading * Vector3.forward * 5f + Vector3.up * 2f;
			raceCamera.transform.position = eye;
			raceCamera.transform.rotation = Quaternion.LookRotation( target - eye );
		}

		/// <summary>The replay view exists only where the track has replay cameras.</summary>
		public bool SetCamera( CameraTypes.CameraType type )
		{
			if ( type == CameraTypes.CameraType.CAM_REPLAY && GameObject.Find( "ReplayCameras" ) == null )
			{
				return false;
			}
			cameraType = type;
			return true;
		}

		/// <summary>Ghosts read no more recorded keys.</summary>
		public void ClearGhostReplayInput()
		{
			for ( int i = 0; i < skiers.Count; i++ )
			{
				if ( i != playerIndex )
				{
					skiers[i].StopInput();
				}
			}
		}

		public void Interpreter()
		{
			ClearGhostReplayInput();
		}

		/// <summary>Refreshes the textures of every skier's avatar.</summary>
		public void RefreshTextures()
		{
			foreach ( SkierPhysic skier in skiers )
			{
				foreach ( CustomAvatar.AvatarCustomizer customizer in skier.qx.GetComponentsInChildren<CustomAvatar.AvatarCustomizer>() )
				{
					customizer.Refresh();
				}
			}
		}

		/// <summary>Dresses the player's avatar as its race data says.</summary>
		public void ApplyProfileSettings()
		{
			if ( !HasPlayerSkier() )
			{
				return;
			}
			AvatarCustomization avatar = GetPlayerSkier().GameData.TimeInfo as AvatarCustomization;
			foreach ( CustomAvatar.AvatarCustomizer customizer in GetPlayerSkier().qx.GetComponentsInChildren<CustomAvatar.AvatarCustomizer>() )
			{
				customizer.ApplyAppearance( avatar );
			}
		}

		/// <summary>Keeps a copy of the player's run, for GetLastRaceData.</summary>
		public void SerializeData()
		{
			if ( HasPlayerSkier() )
			{
				RaceGameData.TryLoad( GetPlayerSkier().GameData.CreateSerializedString(), out lastRaceData );
			}
		}

		public RaceRecord GetLastRaceData()
		{
			return new RaceRecord( lastRaceData );
		}

		public RaceRecord GetData()
		{
			return new RaceRecord( HasPlayerSkier() ? GetPlayerSkier().GameData : null );
		}

		public RaceRecord GetPlayerRecorder()
		{
			return GetData();
		}

		public RaceRecord getLocalPlayer()
		{
			return HasPlayerSkier() ? GetData() : null;
		}

		public bool IsReplayAvailable()
		{
			return HasPlayerSkier() && GetPlayerSkier().GameData.GetCurrentRound().KeyEvents.GetEventCount() > 0;
		}

		public bool controlledPlayerCompletedRace()
		{
			return HasPlayerSkier() && GetPlayerSkier().IsFinished();
		}

		/// <summary>Removes the skiers and the track physics.</summary>
		public void Shutdown()
		{
			Reset();
			ReleasePhysics();
			active = false;
			track = null;
		}

		public void E()
		{
			Shutdown();
		}

		public bool HasPlayerSkier()
		{
			return playerIndex >= 0 && playerIndex < skiers.Count;
		}

		public SkierPhysic GetPlayerSkier()
		{
			return HasPlayerSkier() ? skiers[playerIndex] : null;
		}

		public SkierPhysic GetPlayer()
		{
			return GetPlayerSkier();
		}

		public SkierPhysic b()
		{
			return GetPlayerSkier();
		}

		/// <summary>The skier the camera follows: the player, or the first ghost in a replay without one.</summary>
		public SkierPhysic GetActiveSkier()
		{
			if ( HasPlayerSkier() )
			{
				return GetPlayerSkier();
			}
			return skiers.Count > 0 ? skiers[0] : null;
		}

		public SkierPhysic A()
		{
			return GetActiveSkier();
		}

		/// <summary>The player's skier index, -1 without a player.</summary>
		public int a()
		{
			return HasPlayerSkier() ? playerIndex : -1;
		}

		public List<SkierPhysic> GetSkiers()
		{
			return skiers;
		}

		public List<SkierPhysic> c()
		{
			return GetSkiers();
		}

		/// <summary>The skiers, furthest down the track first.</summary>
		public List<SkierPhysic> GetRaceModeScoreSorter()
		{
			List<SkierPhysic> sorted = new List<SkierPhysic>( skiers );
			sorted.Sort( ( x, y ) => y.GetSplineDistance().CompareTo( x.GetSplineDistance() ) );
			return sorted;
		}

		public IClock D()
		{
			return clock;
		}

		public RaceClock GetClock()
		{
			return new RaceClock( clock );
		}

		public RaceClock GetTimer()
		{
			return GetClock();
		}

		public int GetLaneCount()
		{
			return laneSplines.Count > 0 ? laneSplines.Count : 1;
		}

		/// <summary>A parallel track is raced once per lane; any other track once.</summary>
		public int GetNumLaps()
		{
			return State.Get<ModeGameRace>().CurrentTrackTypeIsParallel ? GetLaneCount() : 1;
		}

		public CollisionLayers GetLayers()
		{
			return layers;
		}

		/// <summary>Turns the collision layers back to their resting state: both off.</summary>
		public void UpdateCollisionValues()
		{
			layers.SetActive( "trackColl", false );
			layers.SetActive( "obstacleColl", false );
		}

		private static DuelContext Sample( SplineSetup spline )
		{
			List<DoubleVector3> points = new List<DoubleVector3>();
			for ( int i = 0; i <= SplineSamples; i++ )
			{
				points.Add( new DoubleVector3( spline.GetPositionConstantSpeed( (float) i / SplineSamples ) ) );
			}
			return new DuelContext( points );
		}
	}
}
