using System.Collections.Generic;
using AchievementsAndAds;
using Controls;
using Ghosts;
using J;
using UnityEngine;

namespace Physics
{
	/// <summary>
	/// One skier of the race world: its run data, its mini mode, the inputs read from its key
	/// stream each physics step, its status and its model in the scene. SkierPhysic adds the board
	/// simulation on top.
	/// </summary>
	public class Skier : ISkier
	{
		private const int KeyThrottle = 0;
		private const int KeySteerAnalog = 1;
		private const int KeySupport = 2;
		private const int KeyReset = 3;
		private const int KeySteerDigital = 4;

		protected string mName;
		protected string mTrackFile;
		protected IClock rPhysicsManager;
		protected Magic.Game.Common.User.Weather rInput;
		protected RaceWorldBase rWorld;
		protected SkierRun mRaceData;
		protected PoseTrack mPositionState = new PoseTrack();
		protected SkierAnimator mAnimator;
		protected SkierModel mRig;
		protected Transform mSkierMesh;
		protected MuscleTestScript mSkierObject;
		protected GroundAligner mObjectRotator;
		protected GroundAligner mSkierSplineRotator;
		protected List<SkierTracks> mSkierTracks = new List<SkierTracks>();
		protected PhysicsTracker mTracker;
		protected bool mStopping;
		protected double mInputThrottle;
		protected double mInputSteerAnalog;
		protected double mInputSteerDigital;
		protected double mInputSupport;
		protected double mInputReset;

		private readonly RaceGameData gameData;
		private readonly MiniMode miniMode;
		private readonly SkierSound sound;
		private SkierStatus status = SkierStatus.BEFORE_START;
		private bool trackerEnabled;
		private bool crashing;

		public Skier( string name, string trackFile, IClock clock, RaceGameData raceGameData, Magic.Game.Common.User.Weather weather, MiniMode miniMode, RaceWorldBase world )
		{
			mName = name;
			mTrackFile = trackFile;
			rPhysicsManager = clock;
			gameData = raceGameData;
			rInput = weather;
			this.miniMode = miniMode;
			rWorld = world;
			mRaceData = new SkierRun( raceGameData );

			mRig = new SkierModel( world.CreateSkierModel( name ) );
			mSkierMesh = mRig.Root.transform;
			mSkierObject = mRig.Root.GetComponentInChildren<MuscleTestScript>();
			mObjectRotator = GroundAligner.Find( mRig.Root, "ShadowBlob" );
			mSkierSplineRotator = GroundAligner.Find( mRig.Root, "SkiShadow" );
			mAnimator = new SkierAnimator( this );
			sound = new SkierSound( this, mRig.Root );
		}

		public RaceGameData GameData
		{
			get { return gameData; }
		}

		public RaceGameData qt
		{
			get { return gameData; }
		}

		public RunStats Stats
		{
			get { return mRaceData.GetStats(); }
		}

		public string Name
		{
			get { return mName; }
		}

		public bool HasFinished { get; set; }

		public MiniMode GetRaceMode()
		{
			return miniMode;
		}

		public SkierAnimator qv
		{
			get { return mAnimator; }
		}

		public SkierModel qy
		{
			get { return mRig; }
		}

		public override GameObject qx
		{
			get { return mRig.Root; }
		}

		public override SkierSound FmodService
		{
			get { return sound; }
		}

		/// <summary>Snow sprays while the skier is on the run, not while crashed or finished.</summary>
		protected bool mColliding
		{
			get { return !crashing && ( status == SkierStatus.STARTING || status == SkierStatus.RACING ); }
		}

		public bool IsCrashing
		{
			get { return crashing; }
		}

		public MiniMode GetMiniMode()
		{
			return miniMode;
		}

		public override MiniMode GetRaceStatus()
		{
			return miniMode;
		}

		public override SkierStatus GetStatus()
		{
			return status;
		}

		public void SetStatus( SkierStatus value )
		{
			status = value;
		}

		public void A( SkierStatus value )
		{
			SetStatus( value );
		}

		public override bool IsFinished()
		{
			return HasFinished;
		}

		/// <summary>True once the mini mode saw a flag missed or failed.</summary>
		public new bool d()
		{
			return miniMode.GetDisqualified() || miniMode.GetFlagFailed();
		}

		public override int F()
		{
			return rPhysicsManager.Step;
		}

		public override float f()
		{
			return (float) ( 1.0 / rPhysicsManager.GetTimeStep() );
		}

		public override float K()
		{
			return (float) Physic.GetMaxSpeed();
		}

		public float k()
		{
			return (float) Physic.GetSplineDistance();
		}

		public float l()
		{
			return (float) Physic.GetTrackPosition();
		}

		public void a( double splineDistance, bool startPhysic )
		{
			Physic.BeamToTrack( splineDistance, startPhysic );
		}

		private SkierPhysic Physic
		{
			get { return (SkierPhysic) this; }
		}

		/// <summary>
		/// A crash hands the model to the ragdoll with the board's velocity; the end of a crash
		/// gives it back to the animation.
		/// </summary>
		public void SetPosition( bool crashing, DoubleVector3 velocity )
		{
			this.crashing = crashing;

			if ( mSkierObject != null )
			{
				mSkierObject.ForceAnimation = !crashing;
				mSkierObject.ApplyAcceleration = velocity;
			}

			sound.Refresh();
		}

		/// <summary>The run is over: inputs stop and the status is raised to FINISHED.</summary>
		/// <summary>The skier reads no more keys, e.g. a ghost once the player has finished.</summary>
		public void StopInput()
		{
			mStopping = true;
		}

		public void EndRace()
		{
			HasFinished = true;
			mStopping = true;

			if ( status < SkierStatus.FINISHED )
			{
				status = SkierStatus.FINISHED;
			}

			sound.Refresh();
		}

		/// <summary>Called by the world once the skier is created: tracker first, then the recorder.</summary>
		public void Prepare( bool isPlayer )
		{
			CreateTracker( isPlayer );
			ConfigureRecorder();
		}

		public virtual void Start()
		{
			HasFinished = false;
			mStopping = false;
			crashing = false;
			status = SkierStatus.BEFORE_START;
			miniMode.Reset();
			mAnimator.Reset();
			sound.Refresh();
		}

		public virtual void ResetToTrack()
		{
			mInputReset = 0.0;
		}

		public virtual void Cleanup()
		{
			miniMode.Cleanup();
			mSkierTracks.Clear();
			rWorld.ReleaseSkierModel( mRig.Root );
		}

		/// <summary>Reads this step's inputs from the run's key stream; a stopped skier gets none.</summary>
		public virtual void Advance()
		{
			if ( mStopping )
			{
				mInputThrottle = 0.0;
				mInputSteerAnalog = 0.0;
				mInputSteerDigital = 0.0;
				mInputSupport = 0.0;
				mInputReset = 0.0;
				return;
			}

			Game2.KeyEventStream keys = gameData.GetCurrentRound().KeyEvents;
			int key;
			int value;

			while ( keys.ReadKeyEvent( rPhysicsManager.Step, out key, out value ) )
			{
				switch ( key )
				{
				case KeyThrottle:
					mInputThrottle = value * 0.001;
					break;
				case KeySteerAnalog:
					mInputSteerAnalog = value * 0.001;
					break;
				case KeySupport:
					mInputSupport = value * 0.001;
					break;
				case KeyReset:
					mInputReset = value;
					break;
				case KeySteerDigital:
					mInputSteerDigital = value * 0.001;
					break;
				}
			}
		}

		public virtual void UpdatePhysics()
		{
			if ( trackerEnabled && mTracker != null )
			{
				mTracker.Update();
			}
		}

		/// <summary>A finished skier reads no more input.</summary>
		public virtual void CheckAsyncPhysics()
		{
			if ( IsFinished() )
			{
				mStopping = true;
			}
		}

		public virtual void Step( double alpha, double frameDelta )
		{
			mAnimator.Update( (float) frameDelta );
			mAnimator.Animate( (float) frameDelta, (float) alpha );
		}

		/// <summary>The key stream is read from the current step on, also where an earlier run (the live race now replayed) left its cursor at the end.</summary>
		protected virtual void ConfigureRecorder()
		{
			gameData.GetCurrentRound().KeyEvents.RewindKey( rPhysicsManager.Step );
			gameData.GetCurrentRound().KeyEvents.SeekKey( rPhysicsManager.Step );
		}

		public virtual void CreateTracker( bool s_ )
		{
			trackerEnabled = s_;
		}
	}
}
