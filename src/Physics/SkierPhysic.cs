/*
 * Runs one skier's fixed-step physics on top of a BoardPhysics simulation. Each step it shapes
 * player input, steps the board, checks for crashes, counts down the crash and finish timers, and
 * feeds the results to the animator, the camera keyframe tracks and the race stats. UpdatePhysics
 * calls UpdateStep1 (input, air friction, board step, collision, mini-mode update, progress), then
 * UpdateRotation and the animator feed, then the base class. Step does the per-frame visual
 * interpolation. With autoBreak, whole-state snapshots taken every 500 steps let GotoSnapshot jump
 * back or forward while PositionLog is trimmed or resumed to match. A crash runs GameSkierFall,
 * then crashCountdown, then BeamToStartAfterCrashTrackpos, StartRace and BeamToTrack, which
 * rebuilds the pose from trackSpline.
 */
using System;
using System.Collections.Generic;

using AchievementsAndAds;
using Controls;
using Ghosts;
using J;
using UnityEngine;

namespace Physics
{
	public class SkierPhysic : Skier
	{
		/// <summary>
		/// Camera rig height above the board when the animator's inverted lean is 0; UpdateRotation
		/// lerps toward RigHeightHigh as that value reaches 1.
		/// </summary>
		private const float RigHeightLow = 1.6f;
		private const float RigHeightHigh = 1.1f;
		protected const int ModeNormal = 0;
		protected const int ModeAlternate = 1;
		protected const double DefaultSpeedFactor = 1.0;
		protected const int CountdownSeconds = 5;
		protected const double DefaultFinishDelay = 3.0;
		protected const double DefaultMassFactor = 1.0;
		/// <summary>
		/// Length of the board velocity at the moment of the last crash; StartRace sets it back to
		/// 0.
		/// </summary>
		public double CrashSpeed = 0.0;
		/// <summary>
		/// When true, UpdateTrackConrer logs the input doubles as raw 64-bit hex patterns, so runs
		/// can be compared bit for bit.
		/// </summary>
		public bool DebugInput = false;
		/// <summary>
		/// Supplies the position, parameter and direction that BeamToTrack uses, so it must be
		/// assigned before any beam call.
		/// </summary>
		public RuntimeFlags.DuelContext trackSpline = null;
		/// <summary>
		/// Refreshed on every Step from mPositionState.IsPlaying; GotoSnapshot and RestoreTo also
		/// write it.
		/// </summary>
		public bool IsReplaying = false;
		/// <summary>
		/// Index of the last airfrictions entry whose Position has been passed; -1 until the first
		/// one is reached. Snapshots save and restore it.
		/// </summary>
		private int airfrictionIndex;
		private XmlAppTrackAirfriction[] airfrictions;
		private BoardPhysics mSkierCollision = null;
		/// <summary>
		/// Created only when autoBreak is set; in UpdateCollision its Touched flag then takes the
		/// place of the forward raycast.
		/// </summary>
		protected TrackCollider trackCollider = null;
		protected float cameraHeight = 0.0f;
		/// <summary>
		/// True when PositionLog already held entries at construction; CheckAsyncPhysics then
		/// compares against the log instead of writing to it.
		/// </summary>
		protected bool isAsync = false;
		private XmlAppTrackAirfriction currentAirfriction = null;
		private bool autoBreak = false;
		/// <summary>
		/// Set by BeamToStartAfterCrashAnimation; while true, UpdateStep1 no longer runs the finish
		/// autopilot.
		/// </summary>
		private bool fullStop = false;
		/// <summary>
		/// Seconds of forced animation left, counted down in UpdateStep1; when it crosses zero,
		/// ForceAnimation is released.
		/// </summary>
		private double animationSeekTarget = 0.0;
		/// <summary>
		/// Previous step's GetForwardOffset and GetLateralOffset values, averaged with the current
		/// ones in the ski-track blending.
		/// </summary>
		private double mAvgCurErrorNextFrame = 0.0;
		private double mAvgCurError = 0.0;
		/// <summary>
		/// Null unless autoBreak is set. Entries are only appended at increasing step numbers, so
		/// Frame rises along the list, which CutFutureOff and the index walk in UpdatePhysics
		/// depend on.
		/// </summary>
		private List<SkierSnapshot> snapshots;
		protected SnowSpray skierRecorder = null;
		private FinishAutopilot finishAutopilot;
		private bool useTracker = false;
		/// <summary>
		/// Edge force applied once, on the step that leaves STARTANIMATION.
		/// </summary>
		protected double startSpeed;
		/// <summary>
		/// Seconds until respawn after a crash; a value above zero means a crash is in progress,
		/// and most of UpdateStep1 is skipped.
		/// </summary>
		protected double crashCountdown;
		/// <summary>
		/// Seconds until EndRace after a crash at or past STOPPED with autoBreak; it keeps counting
		/// while the other updates still run.
		/// </summary>
		protected double finishCountdown;
		/// <summary>
		/// Set to 1.5 s when the mini mode reports a penalty; while positive, lean input is forced
		/// to -0.5.
		/// </summary>
		protected double missedTimeoutTimer;
		private bool started = false;
		private double splineDistance = 0.0;
		private double trackPosition = 0.0;
		public KeyframeTrack CameraPose = new KeyframeTrack( true );
		public KeyframeTrack RootPose = new KeyframeTrack( true );
		public KeyframeTrack CameraTarget = new KeyframeTrack( true );
		/// <summary>
		/// Defaults of 3 s respawn delay and 20 units of track to step back; the constructor
		/// changes both to 5 when autoBreak is set.
		/// </summary>
		private double crashDelay = 3.0;
		private double crashBeamBack = 20.0;
		/// <summary>
		/// Spline distance handed back by a mini-mode penalty; -1 means none, so the respawn falls
		/// back to stepping back crashBeamBack.
		/// </summary>
		private double restartPosition = -1.0;
		/// <summary>
		/// Index of the newest snapshot whose Frame is at or before the current step; -1 when there
		/// is none.
		/// </summary>
		private int activeSnapshotIndex = -1;

		/// <summary>
		/// Order matters here: the mini mode gets this skier before the board exists, and the board
		/// must exist before SnowSpray, the autopilot and the getters can use it.
		/// </summary>
		public SkierPhysic ( string name, string trackFile,
		            IClock clock, RaceGameData raceGameData,
		            Magic.Game.Common.User.Weather weather, MiniMode miniMode,
		            RaceWorldBase world, bool useTracker,
		            XmlAppTrackAirfriction[] airfrictions,
		            bool autoBreak = false,
		            double startSpeed = 5.0 ) : base( name, trackFile, clock, raceGameData, weather, miniMode, world )
		{
			this.useTracker = useTracker;
			this.autoBreak = autoBreak;
			this.startSpeed = startSpeed;

			// A zero or negative start speed falls back to 5.0; for example, passing 0 gives a
			// start push of 5.0.
			if ( this.startSpeed <= 0.0 )
				this.startSpeed = 5.0;

			GetMiniMode().SetGameState( this );

			mSkierCollision = new BoardPhysics( clock, weather, raceGameData.WindAffect, 0, this.autoBreak );
			mSkierCollision.SetBoard( raceGameData.GetTrack(), GetMiniMode().difficulty );

			// SnowSpray takes the board just created, so it cannot move above the BoardPhysics
			// construction.
			skierRecorder = new SnowSpray( this, mSkierCollision, rInput );

			if ( this.autoBreak )
			{
				// A box of extents 0.8 × 0.2 × 2.4 that follows the board each step and reports
				// obstacle contact through Touched.
				ColliderShape shape = rPhysicsManager.RandomSource.CreateShape( new DoubleVector3( 0.8, 0.2, 2.4 ) );

				trackCollider = rPhysicsManager.CreateCollider( shape, true, true );
				rPhysicsManager.Add( trackCollider );

				// With autoBreak, a crash steps back only 5 units but waits 5 s before the
				// respawn.
				crashBeamBack = 5.0;
				crashDelay = 5.0;
				snapshots = new List<SkierSnapshot>();
			}

			// A non-empty log at construction means this run replays a recorded one; the later
			// position checks compare against it.
			if ( mRaceData.GetStats().PositionLog.GetEntries().Count > 0 )
			{
				isAsync = true;
			}

			// Clears the collected targets and zeroes the counters, so stats left from a previous
			// run do not carry over.
			ResetLevelStats();

			this.airfrictions = airfrictions;
			airfrictionIndex = -1;

			// The autopilot gets the finish target and route segments for the current round's
			// track; it is only updated after the finish.
			finishAutopilot = new FinishAutopilot( rPhysicsManager, this, mSkierCollision );
			finishAutopilot.finishTarget = rWorld.FinishTargets.Get( raceGameData.GetCurrentRound().TrackId );
			finishAutopilot.routeSegments = rWorld.RouteSegments.Get( raceGameData.GetCurrentRound().TrackId );
		}

		public DoubleVector3 GetPosition()
		{
			return mSkierCollision.GetFrontEdge();
		}

		public bool IsStarted()
		{
			return started;
		}

		protected void SetStarted( bool value )
		{
			started = value;
		}

		/// <summary>
		/// Many paths use this as the "crash in progress" test: Advance, UpdateCollision logging,
		/// autopilot gating and track blending.
		/// </summary>
		public bool HasCrashCountdown()
		{
			return crashCountdown > 0.0;
		}

		public bool IsSimulationActive()
		{
			return mSkierCollision.IsOnSurface();
		}

		public bool IsAirborne()
		{
			return mSkierCollision.IsCarving();
		}

		public double GetSpeed()
		{
			return mSkierCollision.GetTurnAngle();
		}

		public double GetDistance()
		{
			return mSkierCollision.GetEdgeAngle();
		}

		public double GetVerticalSpeed()
		{
			return mSkierCollision.BrakeAmount;
		}

		public double GetForwardOffset()
		{
			return mSkierCollision.GetPitchAngle();
		}

		public double GetLateralOffset()
		{
			return mSkierCollision.GetRollSpeed();
		}

		public DoubleVector3 GetHeading()
		{
			return mSkierCollision.GetCurrentPosition();
		}

		public DoubleVector3 GetVelocity()
		{
			return mSkierCollision.GetPreviousPosition();
		}

		/// <summary>
		/// Returns 0 when snapshots were never created, that is, when autoBreak is off.
		/// </summary>
		public int GetSnapshotCount()
		{
			if ( snapshots == null )
				return 0;

			return snapshots.Count;
		}

		public int GetSnapshotIndex()
		{
			return activeSnapshotIndex;
		}

		public double GetMaxSpeed()
		{
			return mSkierCollision.GetSlopeFactor();
		}

		public double GetSplineDistance()
		{
			return splineDistance;
		}

		protected void SetSplineDistance( double value )
		{
			splineDistance = value;
		}

		public DoubleVector3 GetNormal()
		{
			return mSkierCollision.GetVelocity();
		}

		public double GetTrackPosition()
		{
			return trackPosition;
		}

		protected void SetTrackPosition( double value )
		{
			trackPosition = value;
		}

		/// <summary>
		/// Passes GetNextFlagTime minus 5 as a spline distance to BeamToTrack, then pushes with
		/// edge force 5. UpdateTrackConrer calls this when the reset input is exactly 1.0.
		/// </summary>
		public override void ResetToTrack()
		{
			BeamToTrack( GetMiniMode().GetNextFlagTime() - 5.0, false );
			mSkierCollision.ApplyEdgeForce( 5.0 );
		}

		/// <summary>
		/// The tracker is destroyed after the base cleanup and then set to null, so a second
		/// Cleanup call skips it.
		/// </summary>
		public override void Cleanup()
		{
			base.Cleanup();

			if ( mTracker != null )
			{
				mTracker.OnDestroy();
				mTracker = null;
			}
		}

		/// <summary>
		/// UpdateStep1 must run first so that the rotation, animator values and rotators all read
		/// the board state after this step's simulation.
		/// </summary>
		public override void UpdatePhysics()
		{
			UpdateStep1();

			UpdateRotation( false );

			mAnimator.tiltInput = (float) mSkierCollision.GetYawRate();
			mAnimator.isPumping = mSkierCollision.IsOnSurface();
			mAnimator.turnInput = (float) mSkierCollision.TurnRate;
			mAnimator.turnTarget = (float) mSkierCollision.ManualTurnRate;
			mAnimator.speedInput = (float) mSkierCollision.GetSpeedSmooth();
			mAnimator.targetLean = (float) mSkierCollision.BalanceState;

			if ( autoBreak )
			{
				mAnimator.useCurveLean = mSkierCollision.IsOnSurface() && mSkierCollision.IsStuck() && mSkierCollision.GetGroundDistance() < 1.2 && !mSkierCollision.IsNearGround();
			}

			// Lean value for the animator: -1 during the first 1.5 s of physics time, the throttle
			// input after that, and the board's LeanInput while the missed-flag timer runs
			// (UpdateTrackConrer has set it to -0.5 then).
			double smoothTime = rPhysicsManager.GetTime() <= 1.5 ? -1.0 : mInputThrottle;

			if ( missedTimeoutTimer > 0.0 )
			{
				smoothTime = mSkierCollision.LeanInput;
			}

			mAnimator.lastLean = (float) smoothTime;

			// The rotators are placed 0.15 and 0.125 above the ground point.
			if ( mSkierSplineRotator != null )
			{
				var rotate_outvec_l = mSkierCollision.GetGroundPoint();
				rotate_outvec_l.Y += 0.15;
				mSkierSplineRotator.UpdatePosition( rotate_outvec_l, mSkierCollision.GetSurfaceNormal(),
				                                        (float) mSkierCollision.GetFriction() );
			}

			if ( mObjectRotator != null )
			{
				var rotate_l2 = mSkierCollision.GetGroundPoint();
				rotate_l2.Y += 0.125;
				mObjectRotator.UpdatePosition( rotate_l2, mSkierCollision.GetRightEdge() );
			}

			if ( mColliding )
			{
				skierRecorder.EmitSnow( rPhysicsManager.Step );
			}

			// Base
			base.UpdatePhysics();

			// Snapshot bookkeeping needs autoBreak and a status below STOPPED.
			if ( snapshots == null || GetStatus() >= Skier.SkierStatus.STOPPED )
				return;

			// The check on the last Frame stops a second snapshot at the same step, for example
			// when Start already captured one or a restore lands on a multiple of 500.
			if ( rPhysicsManager.Step % 500 == 0 )
			{
				if ( snapshots.Count <= 0 || snapshots[snapshots.Count - 1].Frame < rPhysicsManager.Step )
				{
					var state_l = new SkierSnapshot();
					state_l.CaptureFrom( this );

					snapshots.Add( state_l );

					Client.Logger.Debug( LogCat.PHYSICS, "Add physic snapshot " + snapshots.Count );
				}
			}

			// The active index is reset when it points past the list end (after CutFutureOff) or
			// at a later frame (after a rewind), and then rebuilt below.
			if ( activeSnapshotIndex >= snapshots.Count || ( activeSnapshotIndex >= 0 && snapshots[activeSnapshotIndex].Frame > rPhysicsManager.Step ) )
			{
				activeSnapshotIndex = -1;
			}

			if ( snapshots.Count > 0 )
			{
				// Walks forward to the newest snapshot not after the current step; for example,
				// with frames 0, 500 and 1000 at step 700, the index becomes 1.
				for ( int i=activeSnapshotIndex+1; i<snapshots.Count; i++)
				{
					if ( snapshots[ i ].Frame > rPhysicsManager.Step )
						break;

					activeSnapshotIndex = i;
				}
			}
		}

		/// <summary>
		/// While the status is STOPPED or lower, a fresh run writes the board position every 300
		/// steps. A run that started with a log instead compares with any entry at this step; a
		/// mismatch is only logged as an error, never corrected.
		/// </summary>
		public override void CheckAsyncPhysics()
		{
			base.CheckAsyncPhysics();

			if ( GetStatus() <= Skier.SkierStatus.STOPPED )
			{
				if ( !isAsync )
				{
					if ( rPhysicsManager.Step % 300 == 0 )
					{
						mRaceData.GetStats().PositionLog.Record( rPhysicsManager.Step, mSkierCollision.GetCurrentPosition() );
					}
				}
				else
				{
					DoubleVector3 asyncPosition;
					bool ptf_l = mRaceData.GetStats().PositionLog.TryGet( rPhysicsManager.Step, out asyncPosition );
					if ( ptf_l && ( asyncPosition != mSkierCollision.GetCurrentPosition() ) )
					{
						Client.Logger.Error( "Physic is asynchron! " + rPhysicsManager.Step );
						Client.Logger.Error( asyncPosition.ToString() );
						Client.Logger.Error( mSkierCollision.GetCurrentPosition().ToString() );
					}
				}
			}
		}

		/// <summary>
		/// Per-frame visuals. During replay the position state is rewound, the animator is reset
		/// and the rotators are re-placed with zero friction before interpolation.
		/// </summary>
		public override void Step( double alpha, double frameDelta )
		{
			IsReplaying = mPositionState.IsPlaying();

			if ( IsReplaying )
			{
				mPositionState.Rewind();

				mAnimator.Reset();

				if ( mSkierSplineRotator != null )
				{
					mSkierSplineRotator.UpdatePosition( mSkierCollision.GetGroundPoint(), mSkierCollision.GetSurfaceNormal(), 0f );
					mSkierSplineRotator.UpdatePosition( mSkierCollision.GetGroundPoint(), mSkierCollision.GetSurfaceNormal(), 0f );
				}

				if ( mObjectRotator != null )
				{
					mObjectRotator.UpdatePosition( mSkierCollision.GetGroundPoint(), mSkierCollision.GetRightEdge() );
					mObjectRotator.UpdatePosition( mSkierCollision.GetGroundPoint(), mSkierCollision.GetRightEdge() );
					mObjectRotator.UpdateVisuals( false, false );
				}
			}

			// Without a skier object, the mesh takes the interpolated position and rotation
			// directly. With one, the animation is forced and velocity-synced during start states
			// and the finish animation, and the animation root is kept on the rig.
			if ( mSkierObject == null )
			{
				mSkierMesh.position = mPositionState.GetPosition( frameDelta ).Real();
				mSkierMesh.rotation = mPositionState.GetRotation( frameDelta ).Real();
			}
			else
			{
				if ( GetStatus() <= Skier.SkierStatus.STARTING || GetStatus() == Skier.SkierStatus.FINISHANIMATION )
				{
					mSkierObject.ForceAnimation = true;
					mSkierObject.SetPhysicsVelocity( mSkierCollision.GetBody() );
				}

				mRig.SkierAnimationRoot.transform.position = mRig.SkierRig.transform.position;
			}

			// The base step runs before the rotator alpha, track blending, skier alpha and debug
			// board updates, which all use this frame's delta.
			base.Step( alpha, frameDelta );

			if ( mSkierSplineRotator != null )
			{
				mSkierSplineRotator.ActualizeAlpha( (float)frameDelta );
			}

			SetRotationBlendFactorBewteenInertiaAndCurstate();

			ActualizeSkierAlpha( frameDelta );

			mSkierCollision.UpdateDebugBoard( frameDelta );
		}

		/// <summary>
		/// With autoBreak, the animator's smoothCarve and airborne flags are both set, and the
		/// autopilot gets the skier object so it can drive it after the finish.
		/// </summary>
		protected override void ConfigureRecorder()
		{
			base.ConfigureRecorder();

			mAnimator.smoothCarve = autoBreak;
			mAnimator.airborne = autoBreak;

			finishAutopilot.muscleScript = mSkierObject;
		}

		/// <summary>
		/// A tracker is built only when useTracker was passed in: a PhysicsTracker with autoBreak,
		/// otherwise a SimpleTracker.
		/// </summary>
		public override void CreateTracker( bool s_ )
		{
			base.CreateTracker( s_ );

			if ( useTracker )
			{
				if ( autoBreak )
				{
					mTracker = new PhysicsTracker( this, rInput );
				}
				else
				{
					mTracker = new SimpleTracker( this, rInput );
				}
			}
		}

		/// <summary>
		/// While a crash countdown runs, the base advance is skipped and mStopping is cleared.
		/// </summary>
		public override void Advance()
		{
			if ( HasCrashCountdown() )
			{
				mStopping = false;
				return;
			}

			// Base
			base.Advance();
		}

		/// <summary>
		/// STARTANIMATION makes the next UpdateStep1 apply the start push. With autoBreak, a
		/// snapshot is taken here, so index 0 returns to the start state.
		/// </summary>
		public override void Start()
		{
			// Base
			base.Start();

			SetStatus( Skier.SkierStatus.STARTANIMATION );

			if ( mSkierObject != null )
			{
				mSkierObject.ForceAnimation = true;
				mSkierObject.CalculateExtraHeight = false;
			}

			if ( snapshots != null )
			{
				var state_l = new SkierSnapshot();
				state_l.CaptureFrom( this );

				snapshots.Add( state_l );
			}
		}

		/// <summary>
		/// The position state is set with single-argument Set calls after the board beam, so the
		/// rendered skier jumps to the new pose instead of interpolating from the old one.
		/// </summary>
		public void PlaceAt( DoubleVector3 position, Orientation orientation, bool startPhysic = false )
		{
			mSkierCollision.BeamToTarget( position, orientation, startPhysic );

			if ( mSkierObject != null )
			{
				mSkierObject.ForceVelocity( mSkierCollision.GetBody() );
			}

			mPositionState.Set( mSkierCollision.GetCurrentPosition() );
			mPositionState.Set( orientation );
		}

		public void BeamToStart()
		{
			Client.Logger.Debug( LogCat.PHYSICS, "SkierPhysics.BeamToStart" );

			this.BeamToTrack( rWorld.TrackStart, true );
		}

		/// <summary>
		/// Spline distance and track position are both set to the target value, so the next
		/// UpdateTrackProgress starts from there without a jump.
		/// </summary>
		public void BeamToTrack( double splineDistance, bool startPhysic = false )
		{
			Client.Logger.Debug( LogCat.PHYSICS, "SkierPhysic.BeamToTrack, splinedistance = " + splineDistance );

			SetSplineDistance( splineDistance );
			SetTrackPosition( splineDistance );

			DoubleVector3 position = trackSpline.GetPosition( GetSplineDistance() );
			position.Y = 0.0;

			Client.Logger.Debug( LogCat.PHYSICS, "SkierPhysic.BeamToTrack, splinepos (y=0) = " + position );

			// The spline parameter at this distance selects the direction sample that becomes the
			// new heading.
			double heightFactor = trackSpline.GetParameter( GetSplineDistance() );

			DoubleVector3 normalOnSpline;
			trackSpline.GetDirection( out normalOnSpline, heightFactor );
			var normal = normalOnSpline;

			// The direction is flattened to the horizontal plane before the basis is built.
			// Example: for direction (0,0,1), pg = Up × dir = (1,0,0) and bg = dir × pg = (0,1,0),
			// so the skier stands upright facing along the track.
			normal.Y = 0.0;
			normal.Normalize();

			DoubleVector3 pg;
			DoubleVector3 bg;
			pg = DoubleVector3.Cross( DoubleVector3.Up, normal );
			bg = DoubleVector3.Cross( normal, pg );

			var tangente = normal;
			pg.Normalize();
			bg.Normalize();
			tangente.Normalize();

			DoubleMatrix3 basis = new DoubleMatrix3( ref pg, ref bg, ref tangente, false );

			// Speed is read before the beam and written back afterwards, along the unflattened
			// spline direction, so the skier keeps moving down the track after the jump.
			double speed = mSkierCollision.GetSlopeFactor();

			mSkierCollision.BeamToTarget( position, Orientation.FromMatrix( basis ), startPhysic );

			if ( mSkierObject != null )
			{
				mSkierObject.ForceVelocity( mSkierCollision.GetBody() );
			}

			mSkierCollision.SetVelocity( normalOnSpline * speed );

			// Clears any running missed-flag lean and snaps the camera tracks without
			// interpolation.
			missedTimeoutTimer = 0.0;

			UpdateRotation( true );
		}

		/// <summary>
		/// Like BeamToTrack, but the skier object is also forced into animation for 0.5 s, counted
		/// down in UpdateStep1.
		/// </summary>
		public void BeamToTrackAnimated( double splineDistance, bool startPhysic = false )
		{
			this.BeamToTrack( splineDistance, startPhysic );

			if ( mSkierObject != null )
			{
				animationSeekTarget = 0.5;
				mSkierObject.ForceAnimation = true;
			}
		}

		/// <summary>
		/// Drops position-log entries and snapshots after the current step. The loop runs from the
		/// end and stops at the first Frame at or before it, which relies on Frame rising along the
		/// list. It needs snapshots to exist (autoBreak). Example: frames 0, 500, 1000 at step 600
		/// leave 0 and 500.
		/// </summary>
		public void CutFutureOff()
		{
			int checkpoint = rPhysicsManager.Step;

			Client.Logger.Debug( LogCat.PHYSICS, "CutFutureOff: " + checkpoint );

			mRaceData.GetStats().PositionLog.CutAfter( checkpoint );

			for ( int i=snapshots.Count-1; i>=0; i-- )
			{
				if ( snapshots[ i ].Frame > checkpoint )
				{
					snapshots.RemoveAt( i );
				}
				else
				{
					break;
				}
			}
		}

		/// <summary>
		/// An out-of-range index, or autoBreak being off, does nothing. After the restore, going to
		/// the active or an earlier snapshot counts as a rollback: the log is discarded and
		/// restarted at the restored step. A later snapshot continues and resumes the log instead.
		/// </summary>
		public void GotoSnapshot( int stateIndex )
		{
			if ( snapshots == null )
				return;

			Client.Logger.Debug( LogCat.PHYSICS, "GotoSnapshot " + stateIndex + " statecount: " + snapshots.Count );

			if ( stateIndex >= 0 && stateIndex < snapshots.Count )
			{
				bool hadCrashCountdown = this.HasCrashCountdown();

				Client.Logger.Debug( LogCat.PHYSICS, "LoadSnapshot " + stateIndex + " Frame: " + snapshots[stateIndex].Frame );

				snapshots[ stateIndex ].RestoreTo( this );

				IsReplaying = true;

				bool rollback = stateIndex <= activeSnapshotIndex;

				activeSnapshotIndex = stateIndex;

				if ( rollback )
				{
					mRaceData.GetStats().PositionLog.DiscardFrom( rPhysicsManager.Step );
					mRaceData.GetStats().PositionLog.RestartAt( rPhysicsManager.Step );
				}
				else
				{
					mRaceData.GetStats().PositionLog.ContinueFrom( rPhysicsManager.Step );
					mRaceData.GetStats().PositionLog.ResumeAt( rPhysicsManager.Step );
				}

				// The position is set in crash mode when the restored state is mid-crash.
				SetPosition( this.HasCrashCountdown(), DoubleVector3.Zero );

				if ( mSkierObject != null && !this.HasCrashCountdown() )
				{
					if ( GetStatus() == Skier.SkierStatus.RACING )
					{
						animationSeekTarget = 0.5;
						mSkierObject.ForceAnimation = true;
					}

					mSkierObject.ForceVelocity( mSkierCollision.GetBody() );
					mSkierObject.ApplyAcceleration = mSkierCollision.NetForce;

					mSkierObject.SetPhysicsVelocity( mSkierCollision.GetBody() );
				}

				// Collision values are refreshed when the restore ends a crash that was running
				// before it.
				if ( hadCrashCountdown && !this.HasCrashCountdown() )
				{
					rWorld.UpdateCollisionValues();
				}
			}
		}

		/// <summary>
		/// Sets RACING, syncs collision values, and beams to skiLen, clamping negative values to 0.
		/// Outside the rowdy mode and parallel tracks, a start beyond the next flag is moved to 20
		/// before it: skiLen 300 with the next flag at 250 gives 230. Edge force 10 then gives the
		/// skier speed again.
		/// </summary>
		public void StartRace( double skiLen )
		{
			SetStatus( Skier.SkierStatus.RACING );

			SetPosition( false, DoubleVector3.Zero );

			rWorld.UpdateCollisionValues();

			CrashSpeed = 0.0;

			if ( skiLen < 0.0 )
			{
				skiLen = 0.0;
			}

			var currentModeGameRace = State.Get<ModeGameRace>();
			
			if( currentModeGameRace.CurrentGameMode != Magic.Game.Common.User.GameMode.MINIMODE_ROWDY
			&& !currentModeGameRace.CurrentTrackTypeIsParallel
			&& GetMiniMode().flags.Count > 0  ) 
			{
				double trackLength = GetMiniMode().GetNextFlagDistance();
				if ( trackLength > 0.0 && trackLength < skiLen ) 
				{
					skiLen = trackLength - 20.0;
				}
			}
			
			BeamToTrack( skiLen, false );

			mSkierCollision.ApplyEdgeForce( 10.0 );

			if ( mSkierObject != null )
			{
				animationSeekTarget = 0.5;
				mSkierObject.ForceAnimation = true;
			}
		}

		/// <summary>
		/// The same value is stored as the race data's Credit and as the board's random seed.
		/// </summary>
		public void SetWeatherIndex( int newCheckpoint )
		{
			mRaceData.Credit = newCheckpoint;

			mSkierCollision.SetRandomSeed( newCheckpoint );
		}

		/// <summary>
		/// The settings are stored in the race data and also applied to the board with the mini
		/// mode's difficulty.
		/// </summary>
		public void SetTrackConfig( SkiSettings settings )
		{
			mRaceData.SetSkiSettings( settings );

			mSkierCollision.SetBoard( settings, GetMiniMode().difficulty );
		}

		/// <summary>
		/// No bounds or null check: the caller must pass a valid index while snapshots exist.
		/// </summary>
		public int GetSnapshotFrame( int stateIndex )
		{
			return snapshots[stateIndex].Frame;
		}

		/// <summary>
		/// Checks crash causes in a fixed order, and the first match ends the method with true: a
		/// last-hit collider of Type 1, anchor alignment below -10 (the velocity is also zeroed),
		/// the crash map, then the track collider or the raycast, and last the flag crash. Every
		/// cause except the flag crash records CrashSpeed. Debug lines are logged only when no
		/// countdown is running yet.
		/// </summary>
		private bool UpdateCollision()
		{
			if ( mSkierCollision.GetLastHit().Collider.Type == 1 )
			{
				if ( !HasCrashCountdown() )
				{
					Client.Logger.Debug( LogCat.PHYSICS, "Skicrash: ground obstacle." );
				}

				CrashSpeed = mSkierCollision.GetVelocity().Length();
				GameSkierFall();
				return true;
			}

			if ( mSkierCollision.GetAnchorAlignment() < -10.0 )
			{
				if ( !HasCrashCountdown() )
				{
					Client.Logger.Debug( LogCat.PHYSICS, "Skicrash: backwards driving" );
				}

				CrashSpeed = mSkierCollision.GetVelocity().Length();
				mSkierCollision.SetVelocity( DoubleVector3.Zero );
				GameSkierFall();
				return true;
			}

			bool crashmap = GetMiniMode().CheckCrashMap();

			if ( crashmap )
			{
				if ( !HasCrashCountdown() )
				{
					Client.Logger.Debug( LogCat.PHYSICS, "Skicrash: crashmap" );
				}

				CrashSpeed = mSkierCollision.GetVelocity().Length();
				GameSkierFall();

				return true;
			}

			if ( trackCollider != null )
			{
				if ( trackCollider.Touched )
				{
					if ( !HasCrashCountdown() )
					{
						Client.Logger.Debug( LogCat.PHYSICS, "Skicrash: obstacles" );
					}

					CrashSpeed = mSkierCollision.GetVelocity().Length();
					GameSkierFall();
					return true;
				}
			}
			else
			{
				RaycastHit2 hitObject;

				// The ray runs 0.5 above the board from the previous to the current position, then
				// further along the heading: the velocity when speed ≥ 1, otherwise the front
				// edge.
				DoubleVector3 rayShift = new DoubleVector3( 0.0, 0.5, 0.0 );

				DoubleVector3 start = mSkierCollision.GetPreviousPosition() + rayShift;

				var normalSpline = mSkierCollision.GetVelocity().Length();

				DoubleVector3 environment = normalSpline >= 1.0 ? mSkierCollision.GetVelocity() : mSkierCollision.GetFrontEdge();
				environment.Normalize();

				// Extra length is 1 + 4 × clamp(speed/20, 0, 1). Speed 10 gives 3.0; speed 30 or
				// more gives 5.0.
				var normalMagnitude = normalSpline / 20.0;
				normalMagnitude = Pipes.MathUtil.Min( 1.0, normalMagnitude );
				normalMagnitude = Pipes.MathUtil.Max( 0.0, normalMagnitude );

				var extraLength = 1.0 + ( 4.0 * normalMagnitude );

				DoubleVector3 end = mSkierCollision.GetCurrentPosition() + ( environment * extraLength );

				end += rayShift;

				// The trackColl layer is active only around this raycast, so other queries never
				// see it.
				rWorld.GetLayers().SetActive( "trackColl", true );
				bool RayHit_l = rPhysicsManager.Raycast( out hitObject, start, end, true );
				rWorld.GetLayers().SetActive( "trackColl", false );

				if ( RayHit_l )
				{
					if ( hitObject.Collider.Type == 1 )
					{
						if ( !HasCrashCountdown() )
						{
							Client.Logger.Debug( LogCat.PHYSICS, "Skicrash: obstacle" );
						}

						CrashSpeed = mSkierCollision.GetVelocity().Length();
						GameSkierFall();

						return true;
					}
				}
			}

			// The flag crash is checked only when no crash is already counting down, so it cannot
			// restart a running countdown.
			if ( !HasCrashCountdown() )
			{
				bool flagCrash = GetMiniMode().IsFlagCrashEnabled();
				if ( flagCrash )
				{
					GameSkierFall();

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// At STOPPED or later, a skier without autoBreak ends the race at once. With autoBreak it
		/// becomes FINISHEDCRASH and finishCountdown starts, set to the mini mode's time scale if
		/// positive, otherwise crashDelay.
		/// </summary>
		private void GameSkierFall()
		{
			if ( GetStatus() >= Skier.SkierStatus.STOPPED )
			{
				if ( !autoBreak )
				{
					EndRace();
					return;
				}

				SetStatus( Skier.SkierStatus.FINISHEDCRASH );
				finishCountdown = ( GetMiniMode().GetTimeScale() > 0.0 ) ? GetMiniMode().GetTimeScale() : crashDelay;
			}

			if ( GetStatus() != Skier.SkierStatus.CRASHING && GetStatus() != Skier.SkierStatus.FINISHEDCRASH )
			{
				Client.Logger.Info( LogCat.PHYSICS, "crashing" );
				SetStatus( Skier.SkierStatus.CRASHING );
			}

			// The crash event, crash count and countdown are set only on the first call of a crash
			// and only before the finish; repeated calls during the countdown reach just
			// SetPosition. A penalty supplies both the delay and a restart position; otherwise the
			// time scale or crashDelay is used.
			if ( crashCountdown <= 0.0 && !IsFinished() )
			{
				var achievement = new CrashEvent();
				GetMiniMode().messages.Add( achievement );

				mRaceData.GetStats().CrashCount = mRaceData.GetStats().CrashCount + 1;

				double penaltyTime;
				double penaltyPosition;

				if ( GetMiniMode().TakePenalty( out penaltyTime, out penaltyPosition ) )
				{
					crashCountdown = penaltyTime;
					restartPosition = penaltyPosition;
				}
				else
				{
					crashCountdown = ( GetMiniMode().GetTimeScale() > 0.0 ) ? GetMiniMode().GetTimeScale() : crashDelay;
				}
			}

			SetPosition( true, mSkierCollision.GetVelocity() );
		}

		private void ResetLevelStats()
		{
			mRaceData.GetStats().CollectedTargets.Clear();
			mRaceData.GetStats().CrashCount = 0;
			mRaceData.GetStats().Distance = 0;
			mRaceData.GetStats().FlightDistance = 0;
			mRaceData.GetStats().SetMaxEdgeAngle( 0 );
			mRaceData.GetStats().SetMaxSlope( 0 );
		}

		/// <summary>
		/// Marks the finish and lets the autopilot match steering when finishedInTime equals 1. The
		/// status is raised to FINISHED only if it is lower. A full break also sets fullStop, which
		/// stops the autopilot, and calls GameSkierFall.
		/// </summary>
		private void BeamToStartAfterCrashAnimation( bool fullBreak_l )
		{
			HasFinished = true;
			finishAutopilot.matchSteering = GetMiniMode().finishedInTime == 1;

			if ( GetStatus() < Skier.SkierStatus.FINISHED )
			{
				SetStatus( Skier.SkierStatus.FINISHED );
			}

			fullStop = fullBreak_l;

			if ( fullBreak_l )
			{
				GameSkierFall();
			}
		}

		private void BeamToStartAfterCrashTrackpos()
		{
			// A penalty restart position wins if set; otherwise the skier steps back
			// crashBeamBack, for example 400 − 20 = 380. The value is reset to -1 so the next
			// crash uses the default again.
			var startpos_l = restartPosition >= 0.0 ? restartPosition : GetSplineDistance() - crashBeamBack;
			restartPosition = -1.0;

			StartRace( startpos_l );
		}

		private void UpdateStep1()
		{
			// Once a positive StopStep has been passed, the skier is stopped and nothing else in
			// this step runs.
			if ( mRaceData.GetStats().StopStep > 0 && rPhysicsManager.Step > mRaceData.GetStats().StopStep )
			{
				if ( GetStatus() < Skier.SkierStatus.STOPPED )
				{
					Client.Logger.Debug( LogCat.PHYSICS, "Set Stopped" );
					SetStatus( Skier.SkierStatus.STOPPED );
				}

				return;
			}

			// STARTANIMATION lasts exactly one step, which applies the start push. STARTING turns
			// into RACING once physics time passes 3 s, and the animation is released then.
			if ( GetStatus() == Skier.SkierStatus.STARTANIMATION )
			{
				mSkierCollision.ApplyEdgeForce( startSpeed );
				SetStatus( Skier.SkierStatus.STARTING );
			}
			else if ( GetStatus() == Skier.SkierStatus.STARTING && rPhysicsManager.GetTime() > 3.0 )
			{
				SetStatus( Skier.SkierStatus.RACING );

				if ( mSkierObject != null )
				{
					mSkierObject.ForceAnimation = false;
					mSkierObject.CalculateExtraHeight = true;
				}
			}

			double step = rPhysicsManager.GetDeltaTime();

			if ( !fullStop && GetStatus() >= Skier.SkierStatus.FINISHED && !HasCrashCountdown() )
			{
				finishAutopilot.Update( step );
			}

			// During a crash countdown the board is not stepped. When the countdown reaches zero,
			// the respawn happens in the same step. With 0.02 s steps, a 3 s countdown takes 150
			// steps.
			if ( crashCountdown > 0.0 )
			{
				crashCountdown -= step;

				if ( crashCountdown <= 0.0 )
				{
					BeamToStartAfterCrashTrackpos();
				}

				return;
			}

			if ( finishCountdown > 0.0 )
			{
				finishCountdown -= step;

				if ( finishCountdown <= 0.0 )
				{
					EndRace();
				}
			}

			// FINISHEDCRASH only runs the timers above; input, simulation and collision are
			// skipped.
			if ( GetStatus() == Skier.SkierStatus.FINISHEDCRASH )
				return;

			if ( missedTimeoutTimer > 0.0 )
			{
				missedTimeoutTimer -= step;
			}

			if ( rPhysicsManager.Step < 2 )
			{
				Client.Logger.Debug( LogCat.PHYSICS, "step = " + rPhysicsManager.Step + "pos = " + mSkierCollision.GetCurrentPosition() );
			}

			// Input shaping and air friction must be set before StepPhysics, which uses them in
			// this step.
			UpdateTrackConrer();

			updateBorderDistance();

			mSkierCollision.WeatherOverride = GetMiniMode().SampleSpeed();

			// obstacles
			rWorld.GetLayers().SetActive( "obstacleColl", true );
			mSkierCollision.StepPhysics();
			rWorld.GetLayers().SetActive( "obstacleColl", false );

			if ( rPhysicsManager.Step < 2 )
			{
				Client.Logger.Debug( LogCat.PHYSICS, "step = " + rPhysicsManager.Step + "pos = " + mSkierCollision.GetCurrentPosition() );
			}

			// The collider follows the board's new pose after the step, with trackColl active only
			// during its update.
			if ( trackCollider != null )
			{
				trackCollider.Body.SetPose( mSkierCollision.GetCurrentPosition(), mSkierCollision.GetCameraPose() );
				trackCollider.Refresh();
				rWorld.GetLayers().SetActive( "trackColl", true );
				rPhysicsManager.UpdateCollider( trackCollider );
				rWorld.GetLayers().SetActive( "trackColl", false );
			}

			if ( mSkierObject != null )
			{
				if ( animationSeekTarget > 0.0 )
				{
					animationSeekTarget -= step;

					if ( animationSeekTarget <= 0.0 )
					{
						mSkierObject.ForceAnimation = false;
					}
				}

				mSkierObject.ApplyAcceleration = mSkierCollision.NetForce;
				mSkierObject.SetPhysicsVelocity( mSkierCollision.GetBody() );
			}

			// Losing ground contact counts as a crash before any other collision test.
			if ( !mSkierCollision.HasGroundContact )
			{
				if ( !HasCrashCountdown() )
				{
					Client.Logger.Debug( LogCat.PHYSICS, "Skicrash: missing ground" );
				}

				GameSkierFall();

				return;
			}

			if ( UpdateCollision() )
				return;

			// After the finish, the mini mode and progress are no longer updated.
			if ( IsFinished() )
				return;

			GetMiniMode().Update();

			if ( GetMiniMode().GetHasCrashed() )
			{
				GameSkierFall();

				return;
			}

			// A penalty marks the skier as started, runs the 1.5 s missed-flag lean, and tells the
			// animator whether this counts as a disqualification.
			if ( GetMiniMode().GetHasPenalty() )
			{
				this.SetStarted( true );

				missedTimeoutTimer = 1.5;

				mAnimator.jumpPressed = true;
				mAnimator.leftMissed = GetMiniMode().GetDisqualified();
			}

			if ( GetMiniMode().GetTimeUpdated() )
			{
				mSkierCollision.SetBoard( GetMiniMode().skiSettings, GetMiniMode().difficulty );
			}

			// When stuck, the board gets the mini mode's stored vector: if it is longer than the
			// current velocity, only its length is used along the slide direction. Example: stored
			// length 8 with velocity 3 gives the slide direction scaled to 8.
			if ( GetMiniMode().GetIsStuck() )
			{
				DoubleVector3 vel;
				if ( GetMiniMode().lastPosition.SquareLength() > mSkierCollision.GetVelocity().SquareLength() )
				{
					vel = mSkierCollision.GetSlideDirection();
					vel.Normalize();
					vel *= GetMiniMode().lastPosition.Length();
				}
				else
				{
					vel = GetMiniMode().lastPosition;
				}

				mSkierCollision.SetVelocity( vel );
			}

			UpdateAdditions();
		}

		/// <summary>
		/// Progress runs before flag processing. When the mini mode reports that the race started,
		/// the finish handling runs with a full break if it has also ended.
		/// </summary>
		private void UpdateAdditions()
		{
			UpdateTrackProgress();

			GetMiniMode().ProcessFlags();

			if ( GetMiniMode().GetRaceStarted() )
			{
				BeamToStartAfterCrashAnimation( GetMiniMode().GetEnded() );
			}

			if ( !mSkierCollision.IsOnSurface() && mSkierCollision.IsCarving() )
			{
				// Stats are kept in thousandths, truncated by the int cast: 1.2345 becomes 1234.
				// The max edge angle counts only while carving and not on the surface.
				int time = (int) ( mSkierCollision.GetEdgeAngle() * 1000 );

				if ( time > mRaceData.GetStats().GetMaxEdgeAngle() )
				{
					mRaceData.GetStats().SetMaxEdgeAngle( time );
				}
			}

			int time2 = (int)( mSkierCollision.GetSlopeFactor() * 1000 );

			if ( time2 > mRaceData.GetStats().GetMaxSlope() )
			{
				mRaceData.GetStats().SetMaxSlope( time2 );
				// The round's top speed (thousandths of m/s) goes with the race's result to the profile's stats.
				GameData.GetCurrentRound().SetTopSpeed( time2 );
			}
		}

		/// <summary>
		/// The previous spline distance becomes the track position, so the track position trails by
		/// one step. The new distance comes from the mini mode, and its truncated value goes to the
		/// stats and the current round.
		/// </summary>
		private void UpdateTrackProgress()
		{
			SetTrackPosition( GetSplineDistance() );
			SetSplineDistance( GetMiniMode().GetPredictedTime() );
			mRaceData.GetStats().Distance = (int) GetSplineDistance();
			GameData.GetCurrentRound().Distance = mRaceData.GetStats().Distance;
		}

		/// <summary>
		/// Air friction stays 1.0 with autoBreak, without a table, or before the first entry is
		/// reached. Each of the two blocks can move one entry forward when the spline distance
		/// reaches the next Position, so at most two entries are passed per call.
		/// </summary>
		private void updateBorderDistance()
		{
			double airfriction = 1.0;

			if ( !autoBreak )
			{
				if ( airfrictions != null )
				{
					if ( airfrictionIndex >= 0 )
					{
						currentAirfriction = airfrictions[airfrictionIndex];
					}

					if ( airfrictionIndex + 1 < airfrictions.Length )
					{
						var nextairfrictionPosition = airfrictions[airfrictionIndex + 1];

						if ( nextairfrictionPosition != null )
						{
							if ( GetSplineDistance() >= nextairfrictionPosition.Position )
							{
								currentAirfriction = nextairfrictionPosition;
								++airfrictionIndex;
							}
						}
					}

					if ( currentAirfriction != null )
					{
						airfriction = currentAirfriction.Friction;
					}
				}

				if ( airfrictions != null && currentAirfriction != null )
				{
					if ( airfrictionIndex + 1 < airfrictions.Length )
					{
						var nextairfrictionPosition = airfrictions[airfrictionIndex + 1];
						if ( nextairfrictionPosition != null )
						{
							if ( GetSplineDistance() >= nextairfrictionPosition.Position )
							{
								currentAirfriction = nextairfrictionPosition;
								++airfrictionIndex;
							}
						}
					}

					airfriction = currentAirfriction.Friction;
				}
			}

			// The friction is quantised to thousandths: 0.12345 becomes 123 after rounding, then
			// 0.123.
			mSkierCollision.GlobalAirFriction = Pipes.MathUtil.Round( airfriction * 1000.0 );
			mSkierCollision.GlobalAirFriction /= 1000.0;
		}

		/// <summary>
		/// Later rules override earlier ones. Up to 1 s of physics time lean is 0. From over 1 s to
		/// 3 s it is 1 unless a crash counts down. Steering is zeroed up to 3 s. The missed-flag
		/// timer forces -0.5, and autoBreak after the finish forces 0 last.
		/// </summary>
		private void UpdateTrackConrer()
		{
			mSkierCollision.LeanInput = mInputThrottle;
			mSkierCollision.TurnRate = mInputSteerAnalog;
			mSkierCollision.ManualTurnRate = mInputSteerDigital;
			mSkierCollision.HasSupport = mInputSupport;

			if ( DebugInput )
			{
				Client.Logger.Debug( string.Format( "InputThrottle={0,16:X} InputSteerAnalog={1,16:X}", BitConverter.DoubleToInt64Bits( mInputThrottle ),BitConverter.DoubleToInt64Bits( mInputSteerAnalog ) ) );
			}

			bool noAccel = rPhysicsManager.GetTime() <= 1.0;

			bool doAccel = rPhysicsManager.GetTime() > 1.0 && rPhysicsManager.GetTime() <= 3.0 && !HasCrashCountdown();

			if ( rPhysicsManager.GetTime() <= 3.0 )
			{
				mSkierCollision.TurnRate = 0.0;
				mSkierCollision.ManualTurnRate = 0.0;
			}

			if ( noAccel )
			{
				mSkierCollision.LeanInput = 0.0;
			}
			else if ( doAccel )
			{
				mSkierCollision.LeanInput = 1.0;
			}

			if ( missedTimeoutTimer > 0.0 )
			{
				mSkierCollision.LeanInput = -0.5;
			}

			if ( autoBreak && GetStatus() >= Skier.SkierStatus.FINISHED )
			{
				mSkierCollision.LeanInput = 0.0;
			}

			if ( DebugInput )
			{
				Client.Logger.Debug( string.Format( "mPhysicsManager.Time={0,16:X}", BitConverter.DoubleToInt64Bits( rPhysicsManager.GetTime() ) ) );
				Client.Logger.Debug( "noAccel=" + noAccel + " doAccel=" + doAccel );
				Client.Logger.Debug( string.Format( "mTimeoutMissedFlag={0,16:X}", BitConverter.DoubleToInt64Bits( missedTimeoutTimer ) ) );
				Client.Logger.Debug( string.Format( "InputThrottle={0,16:X} InputSteerAnalog={1,16:X}", BitConverter.DoubleToInt64Bits( mSkierCollision.LeanInput ),BitConverter.DoubleToInt64Bits( mSkierCollision.TurnRate ) ) );
			}

			if ( mInputReset == 1.0 )
			{
				ResetToTrack();
			}
		}

		/// <summary>
		/// The camera looks along the velocity when |anchor alignment| is above 10 and squared
		/// speed is above 15 (speed above about 3.87); otherwise it looks along the front edge.
		/// </summary>
		private void UpdateRotation( bool forceImmediately = false )
		{
			DoubleVector3 orient;
			if ( Pipes.MathUtil.Abs( mSkierCollision.GetAnchorAlignment() ) > 10.0 && mSkierCollision.GetVelocity().SquareLength() > 15.0 )
			{
				orient = mSkierCollision.GetVelocity();
			}
			else
			{
				orient = mSkierCollision.GetFrontEdge();
			}

			var rotation = Quaternion.LookRotation( orient.Real() );

			float factorParabola = mAnimator != null ? mAnimator.InvertedLean() : 0.5f;

			// Inverted lean 0 gives a rig height of 1.6, 1 gives 1.1, and the 0.5 used without an
			// animator gives 1.35.
			cameraHeight = Mathf.Lerp( RigHeightLow, RigHeightHigh, factorParabola );

			var shift = new DoubleVector3( 0.0, cameraHeight, 0.0 );
			DoubleVector3 rigPosition = mSkierCollision.GetCurrentPosition() + shift;

			// A forced update uses the separate single-argument Set calls, so the tracks jump to
			// the pose. The normal path passes position and orientation together, and the camera
			// pose takes the look rotation instead of the board's camera pose. In both, the camera
			// target sits 1.1 below the rig (the literal is 1.1f widened to double).
			if ( forceImmediately )
			{
				mPositionState.Set( mSkierCollision.GetCurrentPosition() );
				mPositionState.Set( mSkierCollision.GetCameraPose() );

				CameraPose.Set( rigPosition );
				CameraPose.Set( mSkierCollision.GetCameraPose() );

				RootPose.Set( mSkierCollision.GetCurrentPosition() );
				RootPose.Set( mSkierCollision.GetCameraPose() );

				rigPosition.Y -= 1.100000023841858;

				CameraTarget.Set( rigPosition );
				CameraTarget.Set( mSkierCollision.GetCameraPose() );
			}
			else
			{
				mPositionState.Set( mSkierCollision.GetCurrentPosition(), mSkierCollision.GetCameraPose() );

				CameraPose.Set( rigPosition, new Orientation( rotation ) );
				RootPose.Set( mSkierCollision.GetCurrentPosition(), mSkierCollision.GetCameraPose() );

				rigPosition.Y -= 1.100000023841858;

				CameraTarget.Set( rigPosition, mSkierCollision.GetCameraPose() );
			}
		}

		private void ActualizeSkierAlpha( double timeDelta )
		{
			if ( mObjectRotator != null )
			{
				mObjectRotator.ActualizeAlpha( (float)timeDelta );
			}
		}

		/// <summary>
		/// Ski tracks pause while on the surface, below a GetMaxSpeed of 10, or during a crash; on
		/// the surface without carving they also fade out over 4. The offset history updates only
		/// in the active branch, so after a pause the first average uses older values.
		/// </summary>
		private void SetRotationBlendFactorBewteenInertiaAndCurstate()
		{
			foreach ( SkierTracks tracks in mSkierTracks )
			{
				bool wasPaused = tracks.Paused;

				if ( mSkierCollision.IsOnSurface() || this.GetMaxSpeed() < 10.0 || this.HasCrashCountdown() )
				{
					if ( mSkierCollision.IsOnSurface() && !mSkierCollision.IsCarving() )
					{
						tracks.FadeOut( 4.0f );
					}

					tracks.Paused = true;
				}
				else
				{
					if ( wasPaused )
					{
						tracks.Restart( false, false );
					}

					tracks.Paused = false;

					// Yaw rate × 5 dims one side: positive values reduce the right alpha, negative
					// values the left. If the averaged lateral offset is larger than the forward
					// one, both are reduced further by their difference / 5.
					float acc = (float)( mSkierCollision.GetYawRate() * 5.0 );
					float avgCurError = (float)( ( mAvgCurError + this.GetLateralOffset() ) * 0.5 );
					float avgCurErrorNextFrame = (float)( ( mAvgCurErrorNextFrame + this.GetForwardOffset() ) * 0.5 );
					mAvgCurError = this.GetLateralOffset();
					mAvgCurErrorNextFrame = this.GetForwardOffset();

					float AdditionalCurErrrorImpact = 0.0f;
					if ( Mathf.Abs( avgCurError ) > Mathf.Abs( avgCurErrorNextFrame ) )
					{
						AdditionalCurErrrorImpact = Mathf.Abs( avgCurError - avgCurErrorNextFrame ) / 5.0f;
					}

					float alphaRight = Mathf.Max( 0f, 1f - Mathf.Clamp01( acc ) - AdditionalCurErrrorImpact );
					float alphaLeft = Mathf.Max( 0f, 1f - Mathf.Clamp01( -acc ) - AdditionalCurErrrorImpact );

					float factor = 0.5f;
					if ( mSkierCollision.IsAdvanced )
					{
						factor = Mathf.Pow( Mathf.Clamp01( (float) mSkierCollision.WeatherOverride * 2f ), 2f );
					}

					// Alphas are scaled so their sum is at most 1, then multiplied by the factor.
					// Example: yaw rate 0.1 gives right 0.5 and left 1.0, so total = 0.5 / 1.5 ≈
					// 0.333, and the result is right ≈ 0.167, left ≈ 0.333. With IsAdvanced,
					// WeatherOverride 0.3 gives factor 0.6² = 0.36.
					float total = ( 1f / Mathf.Max( 1f, alphaRight + alphaLeft ) ) * factor;
					alphaRight *= total;
					alphaLeft *= total;

					tracks.AlphaRight = alphaRight;
					tracks.AlphaLeft = alphaLeft;
				}
			}
		}

		/// <summary>
		/// True only when the given board is this skier's own instance by reference; null gives
		/// false.
		/// </summary>
		public bool OwnsSimulation( BoardPhysics collision )
		{
			return collision != null && ReferenceEquals( mSkierCollision, collision );
		}

		/// <summary>
		/// Value-type copy of everything GotoSnapshot needs to restore one step: board, timers,
		/// pose tracks, mini-mode state, stats and animation. Fields map as CaptureFrom assigns
		/// them; for example, WasAirborne holds the started flag and SnapshotSpeed holds the spline
		/// distance.
		/// </summary>
		public struct SkierSnapshot
		{
			public bool WasAirborne;
			public int Frame;
			public KeyframeTrack PositionSnapshot;
			public KeyframeTrack VelocitySnapshot;
			public KeyframeTrack CameraSnapshot;
			public double SnapshotSpeed;
			public bool WasReplaying;
			private int _airfrictionIndex;
			private BoardPhysics.BoardSnapshot _info;
			private Skier.SkierStatus _mStatus;
			private bool _hadFinished;
			private bool _forceAnimation;
			private double _animationSeekTarget;
			private MiniMode.MiniModeState _WiindMemInfo;
			private Ragdoll.PoseStore _AnimationState;
			private List<int> _CollectedTargets;
			private int _mRunsWithoutTarget;
			private int _mDistanceOffTrack;
			private int _mDistOffFly;
			private int mRunEvent;
			private int mLongestFall;
			private double _restartPosition;
			private SkierAnimator.SkierSnapshot _RanIndicatorState;
			private double sponge;
			private double _crashCountdown;
			private double _finishCountdown;
			private double _missedTimeoutTimer;

			/// <summary>
			/// Writes the saved Frame into the physics manager's step counter, so the log calls in
			/// GotoSnapshot use the restored step. The collected-target list is cleared and
			/// refilled from this snapshot's own list, so the live stats never share it. Pose
			/// tracks are copied into the existing tracks.
			/// </summary>
			public void RestoreTo( SkierPhysic s )
			{
				s.SetStarted( WasAirborne );
				s.mPositionState.Set( CameraSnapshot.GetLastPosition() );
				s.mPositionState.Set( CameraSnapshot.GetLastOrientation() );
				s.CameraPose.CopyFrom( PositionSnapshot );
				s.RootPose.CopyFrom( VelocitySnapshot );
				s.SetSplineDistance( SnapshotSpeed );
				s.IsReplaying = WasReplaying;
				s.SetTrackPosition( sponge );
				s.airfrictionIndex = _airfrictionIndex;
				_info.ApplyTo( s.mSkierCollision );
				s.animationSeekTarget = _animationSeekTarget;
				s.crashCountdown = _crashCountdown;
				s.finishCountdown = _finishCountdown;
				s.restartPosition = _restartPosition;
				s.missedTimeoutTimer = _missedTimeoutTimer;
				s.rPhysicsManager.Step = Frame;

				s.SetStatus( this._mStatus );
				s.HasFinished = _hadFinished;
				_WiindMemInfo.Restore( s.GetMiniMode() );
				s.mRaceData.GetStats().CollectedTargets.Clear();
				s.mRaceData.GetStats().CollectedTargets.AddRange( _CollectedTargets );
				s.mRaceData.GetStats().CrashCount = _mRunsWithoutTarget;
				s.mRaceData.GetStats().Distance = _mDistanceOffTrack;
				s.mRaceData.GetStats().FlightDistance = _mDistOffFly;
				s.mRaceData.GetStats().SetMaxEdgeAngle( mRunEvent );
				s.mRaceData.GetStats().SetMaxSlope( mLongestFall );

				if ( s.mSkierObject != null )
				{
					s.mSkierObject.ForceAnimation = this._forceAnimation;
				}

				_RanIndicatorState.Restore( s.mAnimator );

				if ( s.mSkierObject != null )
				{
					s.mSkierObject.SetAnimationState( _AnimationState );
				}
			}

			/// <summary>
			/// Each keyframe track and the target list are copied into new objects, so later
			/// changes to the live skier do not alter the snapshot. Without a skier object, the
			/// forced-animation flag and animation state keep their defaults.
			/// </summary>
			public void CaptureFrom( SkierPhysic s )
			{
				WasAirborne = s.IsStarted();
				CameraSnapshot = new KeyframeTrack( true );
				CameraSnapshot.CopyFrom( s.mPositionState );
				PositionSnapshot = new KeyframeTrack( true );
				PositionSnapshot.CopyFrom( s.CameraPose );
				VelocitySnapshot = new KeyframeTrack( true );
				VelocitySnapshot.CopyFrom( s.RootPose );
				SnapshotSpeed = s.GetSplineDistance();
				WasReplaying = s.IsReplaying;
				sponge = s.GetTrackPosition();
				_airfrictionIndex = s.airfrictionIndex;
				_info = new BoardPhysics.BoardSnapshot();
				_info.CaptureFrom( s.mSkierCollision );
				_animationSeekTarget = s.animationSeekTarget;
				_crashCountdown = s.crashCountdown;
				_finishCountdown = s.finishCountdown;
				_restartPosition = s.restartPosition;
				_missedTimeoutTimer = s.missedTimeoutTimer;
				Frame = s.rPhysicsManager.Step;
				_mStatus = s.GetStatus();
				_hadFinished = s.HasFinished;
				_WiindMemInfo = s.GetMiniMode().CreateState();
				_WiindMemInfo.Capture( s.GetMiniMode() );
				_CollectedTargets = new List<int>( s.mRaceData.GetStats().CollectedTargets );
				_mRunsWithoutTarget = s.mRaceData.GetStats().CrashCount;
				_mDistanceOffTrack = s.mRaceData.GetStats().Distance;
				_mDistOffFly = s.mRaceData.GetStats().FlightDistance;
				mRunEvent = s.mRaceData.GetStats().GetMaxEdgeAngle();
				mLongestFall = s.mRaceData.GetStats().GetMaxSlope();
				if ( s.mSkierObject != null )
				{
					_forceAnimation = s.mSkierObject.ForceAnimation;
				}
				_RanIndicatorState = new SkierAnimator.SkierSnapshot();
				_RanIndicatorState.Capture( s.mAnimator );
				if ( s.mSkierObject != null )
				{
					_AnimationState = s.mSkierObject.GetAnimationState();
				}
			}
		}
	}
}
