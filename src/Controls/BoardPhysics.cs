/*
 * Simulates a board body on a RigidBody, one StepPhysics call at a time. Each step saves the pose,
 * resets the force to gravity, and picks friction values from a balance value driven by LeanInput.
 * It then adds steering torque and drag and integrates once to predict a pose. The terrain object
 * is queried below that predicted pose to collect penetrating contact points; the saved pose is
 * put back, contact impulses are applied and the body is integrated again. IsAdvanced selects an
 * eight-point contact model with one query per point and extra collision passes; otherwise four
 * points are tested against a plane, and BoardSnapshot copies the mutable state out and back in.
 */
using System.Collections.Generic;
using AchievementsAndAds;
using Client;
using Ghosts;
using J;
using Magic.Game.Common.User;
using Physics;
using Pipes;
using UnityEngine;

namespace Controls {
    /// <summary>
    /// Public fields are either inputs read during StepPhysics (LeanInput, TurnRate,
    /// ManualTurnRate, HasSupport, GlobalAirFriction, WeatherOverride, IsSuspended, LogPositions)
    /// or outputs written by it (NetForce, BrakeAmount, ForwardSpeed, LateralSpeed, BalanceState,
    /// HasGroundContact, IsSkiBraking).
    /// </summary>
    public class BoardPhysics {
        /// <summary>
        /// Multiplier on mass for the force pushed along the negative surface normal while
        /// mPushDownTimer is positive.
        /// </summary>
        private const double DownForceFactor = 15d;
        /// <summary>
        /// Amount mBalance moves per unit of the per-step value from mTerrain.c(); with a value of
        /// 0.02 that is 0.027 per step.
        /// </summary>
        private const double BalanceChangeRate = 1.35;
        /// <summary>
        /// Starting value of mPushDownTimer, which counts down by the per-step value; with 0.02 the
        /// push lasts about 15 steps.
        /// </summary>
        private const double PushDownDuration = 0.3;

        /// <summary>
        /// Written at the end of StepPhysics from GetPitchAngle(), the smoothed raw lateral
        /// correction; ForwardSpeed copies GetRollSpeed(), the smoothed applied lateral force.
        /// </summary>
        public double LateralSpeed;
        public double ForwardSpeed;
        /// <summary>
        /// Per-mass acceleration summed in updateImpulse; ApplyImpulse multiplies it by the body
        /// mass before adding it as a force.
        /// </summary>
        public DoubleVector3 NetForce;
        public bool DebugMode;
        public bool IsAdvanced;
        /// <summary>
        /// Scales both air frictions in updateFriction through (GlobalAirFriction − 1) × 2 + 1: a
        /// value of 1 leaves them unchanged and 1.5 doubles them.
        /// </summary>
        public double GlobalAirFriction;
        public double BalanceState;
        public bool HasGroundContact;
        /// <summary>
        /// Any positive value makes mSupportTime grow in updateImpulse; zero or less resets it to
        /// 0.
        /// </summary>
        public double HasSupport;
        public double TurnRate;
        /// <summary>
        /// Replaces TurnRate whenever it is non-zero, and it also turns off the automatic torque
        /// correction in updateImpulse.
        /// </summary>
        public double ManualTurnRate;
        /// <summary>
        /// Mapped to a balance target (1 − LeanInput) / 2: −1 gives 1, 0 gives 0.5, +1 gives 0.
        /// </summary>
        public double LeanInput;
        public bool IsSkiBraking;
        public double BrakeAmount;
        public bool LogPositions;
        public bool UseRigidPhysics;
        /// <summary>
        /// When set, gravity becomes a zero force, updateImpulse is skipped and the ground query
        /// and collision passes do not run.
        /// </summary>
        public bool IsSuspended;
        /// <summary>
        /// Per-state value from the active SkiProfile; updateImpulse adds a random number to it and
        /// converts the sum from degrees to radians to size the steering torque.
        /// </summary>
        private double mAgility;
        private double mAirFriction;
        private double mPushDownTimer;
        private GameObject mDebugObjectCube;
        private GameObject mDebugObjectBoard;
        /// <summary>
        /// Body axis 2 with its Y component zeroed and no normalization, refreshed after every step
        /// and after BeamToTarget.
        /// </summary>
        private DoubleVector3 mFlatForward;
        private double mSettingsFactor;
        private double mForwardFriction;
        private bool mHasCollision;
        private DoubleVector3 mSlideDirection;
        private RaycastHit2 mLastHit;
        /// <summary>
        /// Hits whose BcQ.Bce differs from this id still count as ground contact, but they leave
        /// the ground point, normal and friction unchanged.
        /// </summary>
        private int mAreaId;
        /// <summary>
        /// Four-point mode only: built from the body's side and forward axes with their
        /// surface-normal parts removed, with the normal as the middle axis.
        /// </summary>
        private Matrix3 mGroundFrame;
        private double mJumpAirFriction;
        private double mSupportTime;
        /// <summary>
        /// Set by updateVisualAngle and consumed by the next updateImpulse, which converts it into
        /// a push-down timer.
        /// </summary>
        private bool mTriggerPushDown;
        private bool mIsNearGround;
        private double mGroundDistance;
        private DoubleVector3 mPreviousVelocity;
        /// <summary>
        /// Height above the ground point's Y that the body must exceed before updateVisualAngle
        /// sets mOnSurface.
        /// </summary>
        private double mLiftOffHeight;
        /// <summary>
        /// Ground Y minus body Y at the predicted pose; a positive value means the body is below
        /// the ground point.
        /// </summary>
        private double mGroundHeightOffset;
        /// <summary>
        /// Multiplied by 9.81, it caps the lateral correction acceleration in updateImpulse.
        /// </summary>
        private double mMaxNoSlip;
        private int mMissedGroundCount;
        private IClock mTerrain;
        /// <summary>
        /// Index into the SkiProfile arrays, chosen from mBalance in updateFriction.
        /// </summary>
        private int mFrictionState;
        private DoubleVector3 mPosition;
        private DoubleVector3 mPrevPosition;
        private MultiplyWithCarryRandom mRandom;
        private Orientation mCameraPose;
        /// <summary>
        /// Pose captured by savePosState before the predictive integration and put back by
        /// restoreRigidState; velocity and momentum are not part of it.
        /// </summary>
        private Matrix3 mSavedInverseRotation;
        private DoubleVector3 mSavedPosition;
        private Matrix3 mSavedOrientation;
        private Matrix3 mSavedWorldInverseInertia;
        private double mSideFriction;
        private SkiSettings mSettings;
        /// <summary>
        /// Exponential average (0.92 old, 0.08 new) of the finite-difference acceleration, updated
        /// only in advanced mode.
        /// </summary>
        private DoubleVector3 mSmoothedAcceleration;
        private RigidBody mRigidbody;
        protected double maxRoll;
        /// <summary>
        /// Velocity derived from the change of mPosition over a step, not read from the rigid body;
        /// SetVelocity overwrites it directly.
        /// </summary>
        private DoubleVector3 mVelocity;
        private Weather mWeather;
        private double mFriction;
        /// <summary>
        /// Set true by updateVisualAngle once the body rises more than mLiftOffHeight above the
        /// ground point, and cleared on the next contact; updateImpulse treats false as the
        /// in-contact case.
        /// </summary>
        private bool mOnSurface;
        private bool mCarving;
        private double mTurnAngle;
        private double mEdgeAngle;
        private bool mStuck;
        private double mPitchAngle;
        private double mRollSpeed;
        private double mYawRate;
        private double mSpeedSmooth;
        private double mLiftForce;
        /// <summary>
        /// In advanced mode, a value of zero or more makes updateFriction sample the profile table
        /// at this value instead of using mWeather; the default −1 keeps mWeather.
        /// </summary>
        public double WeatherOverride = -1d;
        private List<DoubleVector3> mTrackPoints = new List<DoubleVector3>();
        private KeyframeTrack mDebugTrack = new KeyframeTrack(true);
        /// <summary>
        /// Base drag coefficients; updateFriction rescales copies of them every step, so these
        /// values set the baseline for every friction state.
        /// </summary>
        private double mDefaultAirFriction = 0.00025;
        private double mDefaultAdvancedAirFriction = 0.00075;
        private double mDefaultJumpAirFriction = 0.0015;
        /// <summary>
        /// Stored as an acceleration; resetForces multiplies it by mass.
        /// </summary>
        private DoubleVector3 mGravity = new DoubleVector3(0d, -5.41, 0d);
        private List<RaycastHit2> mHits = new List<RaycastHit2>();
        private DoubleVector3 mSurfaceNormal = new DoubleVector3(0d, 1d, 0d);
        private DoubleVector3 mGroundPoint = DoubleVector3.aOu;
        /// <summary>
        /// Starts at π/2, the value the lean formula in updateVisualAnglesFor3D is centred on.
        /// </summary>
        private double mSmoothedLeanAngle = 1.5707963705062866;
        private DoubleVector3 mLiftOffPoint = DoubleVector3.aOu;
        private SkiProfileTable mProfileTable = new SkiProfileTable();
        /// <summary>
        /// Neutral at 0.5; updateFriction bounds it to [0, 1] before choosing a friction state.
        /// </summary>
        private double mBalance = 0.5;

        public BoardPhysics(IClock terrain, Weather weather, int seed, int areaId, bool isAdvanced)
        {
            mTerrain = terrain;
            mWeather = weather;
            SetSpeedSmooth(0.5);
            mAreaId = areaId;
            IsAdvanced = isAdvanced;
            // The rigid camera mode in warpTransform is the default only for non-advanced boards.
            UseRigidPhysics = !IsAdvanced;
            mAirFriction = IsAdvanced ? mDefaultAdvancedAirFriction : mDefaultAirFriction;
            mJumpAirFriction = mDefaultJumpAirFriction;
            // A lower lift-off threshold in advanced mode means mOnSurface is set after a smaller
            // rise.
            mLiftOffHeight = IsAdvanced ? 0.3 : 0.5;
            mRandom = new MultiplyWithCarryRandom(seed);
            Matrix3 inertia = Matrix3.A(80.0, 80.0, 80.0);
            mRigidbody = new RigidBody(inertia, 40.0, DoubleVector3.aOu, Matrix3.c());
            // Four corners of a 0.8 by 2.4 rectangle 0.1 below the body origin; advanced mode adds
            // the same rectangle 0.1 above, giving eight points.
            mTrackPoints.Add(new DoubleVector3(0.4, -0.1, 1.2));
            mTrackPoints.Add(new DoubleVector3(-0.4, -0.1, 1.2));
            mTrackPoints.Add(new DoubleVector3(-0.4, -0.1, -1.2));
            mTrackPoints.Add(new DoubleVector3(0.4, -0.1, -1.2));
            if (IsAdvanced) {
                mTrackPoints.Add(new DoubleVector3(0.4, 0.1, 1.2));
                mTrackPoints.Add(new DoubleVector3(-0.4, 0.1, 1.2));
                mTrackPoints.Add(new DoubleVector3(-0.4, 0.1, -1.2));
                mTrackPoints.Add(new DoubleVector3(0.4, 0.1, -1.2));
            }
            // Creates copies of named scene objects that show the ground point and the recorded
            // track.
            if (DebugMode) {
                GameObject gameObject = GameObject.Find("SkierDebugCube");
                mDebugObjectCube = (UnityEngine.Object.Instantiate(gameObject) as GameObject);
                if (mDebugObjectCube != null) {
                    mDebugObjectCube.transform.parent = null;
                    mDebugObjectCube.transform.position = Vector3.zero;
                    mDebugObjectCube.transform.position = Vector3.zero;
                }
                GameObject gameObject2 = GameObject.Find("DebugBoard");
                mDebugObjectBoard = (UnityEngine.Object.Instantiate(gameObject2) as GameObject);
                if (mDebugObjectBoard != null) {
                    mDebugObjectBoard.transform.parent = null;
                    mDebugObjectBoard.transform.position = Vector3.zero;
                    mDebugObjectBoard.transform.position = Vector3.zero;
                    mDebugObjectBoard.GetComponent<Renderer>().enabled = true;
                }
            }
        }

        /// <summary>
        /// updateImpulse and warpTransform treat this same axis 2 as the board's forward direction.
        /// </summary>
        public DoubleVector3 GetFrontEdge()
        {
            return mRigidbody.Orientation.A(2);
        }

        public DoubleVector3 GetRightEdge()
        {
            return mRigidbody.Orientation.A(0);
        }

        public double GetFriction()
        {
            return mFriction;
        }

        protected void SetFriction(double friction)
        {
            mFriction = friction;
        }

        public DoubleVector3 GetSlideDirection()
        {
            return mSlideDirection;
        }

        public RaycastHit2 GetLastHit()
        {
            return mLastHit;
        }

        public DoubleVector3 GetSurfaceNormal()
        {
            return mSurfaceNormal;
        }

        public DoubleVector3 GetGroundPoint()
        {
            return mGroundPoint;
        }

        public bool IsOnSurface()
        {
            return mOnSurface;
        }

        protected void SetOnSurface(bool onSurface)
        {
            mOnSurface = onSurface;
        }

        public bool IsCarving()
        {
            return mCarving;
        }

        protected void SetCarving(bool carving)
        {
            mCarving = carving;
        }

        public double GetTurnAngle()
        {
            return mTurnAngle;
        }

        protected void SetTurnAngle(double angle)
        {
            mTurnAngle = angle;
        }

        public double GetEdgeAngle()
        {
            return mEdgeAngle;
        }

        protected void SetEdgeAngle(double angle)
        {
            mEdgeAngle = angle;
        }

        public bool IsNearGround()
        {
            return mIsNearGround;
        }

        public bool IsStuck()
        {
            return mStuck;
        }

        private void SetStuck(bool stuck)
        {
            mStuck = stuck;
        }

        public double GetGroundDistance()
        {
            return mGroundDistance;
        }

        public double GetPitchAngle()
        {
            return mPitchAngle;
        }

        private void SetPitchAngle(double angle)
        {
            mPitchAngle = angle;
        }

        public double GetRollSpeed()
        {
            return mRollSpeed;
        }

        private void SetRollSpeed(double speed)
        {
            mRollSpeed = speed;
        }

        public double GetYawRate()
        {
            return mYawRate;
        }

        protected void SetYawRate(double rate)
        {
            mYawRate = rate;
        }

        public DoubleVector3 GetCurrentPosition()
        {
            return mPosition;
        }

        public DoubleVector3 GetPreviousPosition()
        {
            return mPrevPosition;
        }

        public Orientation GetCameraPose()
        {
            return mCameraPose;
        }

        public double GetSpeedSmooth()
        {
            return mSpeedSmooth;
        }

        protected void SetSpeedSmooth(double speed)
        {
            mSpeedSmooth = speed;
        }

        public RigidBody GetBody()
        {
            return mRigidbody;
        }

        public double GetSlopeFactor()
        {
            return mRigidbody.GetVelocity().a(GetFrontEdge());
        }

        /// <summary>
        /// Replaces the rigid body's velocity with the front axis scaled by amount instead of
        /// adding a force; mVelocity is not touched, so 0 stops the body while the derived velocity
        /// still reflects last step.
        /// </summary>
        public void ApplyEdgeForce(double amount)
        {
            mRigidbody.SetVelocity(GetFrontEdge() * amount);
        }

        public double GetAnchorAlignment()
        {
            return mRigidbody.GetVelocity().a(mFlatForward);
        }

        public double GetLiftForce()
        {
            return mLiftForce;
        }

        protected void SetLiftForce(double force)
        {
            mLiftForce = force;
        }

        public DoubleVector3 GetVelocity()
        {
            return mVelocity;
        }

        /// <summary>
        /// Setting mPreviousVelocity as well makes the next finite-difference acceleration in
        /// updateVisualAnglesFor3D start from zero change.
        /// </summary>
        public void SetVelocity(DoubleVector3 velocity)
        {
            mRigidbody.SetVelocity(velocity);
            mVelocity = velocity;
            mPreviousVelocity = velocity;
        }

        /// <summary>
        /// Despite taking an acceleration, this adds mass × acceleration as a force, so the value
        /// takes effect through the next force integration.
        /// </summary>
        public void ApplyImpulse(DoubleVector3 acceleration)
        {
            mRigidbody.AddForce(mRigidbody.Mass * acceleration);
        }

        /// <summary>
        /// Drops the body onto the terrain below position, sets its orientation and resets
        /// ground-related state so the next StepPhysics starts from rest on that spot.
        /// </summary>
        public void BeamToTarget(DoubleVector3 position, Orientation rotation, bool nearGround = false)
        {
            Client.Logger.B(LogCat.PHYSICS, "BoardPhysics.Beamto = " + position.ToString(), null);
            RaycastHit2 hit;
            DoubleVector3 top = position;
            // Query span from +5000 down to −5000 at the target's X and Z, so any terrain height
            // in that range is found.
            top.aOP = 5000.0;
            DoubleVector3 bottom = position;
            bottom.aOP = -top.aOP;
            bool found = mTerrain.A(out hit, top, bottom, true);
            hit.Bcq.B();
            if (found) {
                mRigidbody.Position = hit.Bcr;
                // Near-ground placement uses 0.06 above the hit in advanced mode, otherwise 0.5;
                // non-advanced boards use 0.1 in both cases.
                if (nearGround) {
                    mRigidbody.Position.aOP += IsAdvanced ? 0.06 : 0.1;
                } else {
                    mRigidbody.Position.aOP += IsAdvanced ? 0.5 : 0.1;
                }
                Client.Logger.B(LogCat.PHYSICS, "BoardPhysics.BeamTo position = " + mRigidbody.Position.ToString(), null);
                mRigidbody.Orientation = new Matrix3(rotation);
                // warpTransform copies the new position into mPosition, and mPrevPosition is set
                // equal so GetPreviousPosition and GetCurrentPosition agree until the next step.
                warpTransform();
                mPrevPosition = mPosition;
                mGroundPoint = hit.Bcr;
                mSurfaceNormal = hit.Bcq;
                // Zero is also what a hit with Bcp of 0.5 would give in updateBeamModelHeight.
                SetFriction(0.0);
                mFlatForward = mRigidbody.Orientation.A(2);
                mFlatForward.aOP = 0.0;
                mMissedGroundCount = 0;
            } else {
                Client.Logger.B(LogCat.PHYSICS, "BoardPhysics.BeamTo: no ground hit at coords " + position, null);
            }
            // Runs on both outcomes, so a miss still clears mOnSurface and passes the memento to
            // ControlNode.A while the pose stays unchanged.
            SetOnSurface(false);
            ControlNode.A(new BeamToMemento {
                mW = this
            }, true);
        }

        public void UpdateDebugBoard(double time)
        {
            if (mDebugObjectBoard != null) {
                time = 1.0;
                mDebugObjectBoard.transform.position = mDebugTrack.A(time).A();
                mDebugObjectBoard.transform.rotation = mDebugTrack.a(time).A();
            }
        }

        /// <summary>
        /// Replaces the generator whose values perturb agility in updateImpulse.
        /// </summary>
        public void SetRandomSeed(int seed)
        {
            mRandom = new MultiplyWithCarryRandom(seed);
        }

        /// <summary>
        /// Keeps its own copy of settings and rebuilds the profile table that updateFriction reads
        /// from on every step.
        /// </summary>
        public void SetBoard(SkiSettings settings, double factor)
        {
            mSettings = new SkiSettings(settings);
            mSettingsFactor = factor;
            mProfileTable.SetSkiSettings(mSettings, IsAdvanced, mSettingsFactor);
        }

        public void StepPhysics()
        {
            // mPosition still holds the previous step's final position here, so the velocity
            // derived at the end of this method spans exactly this step.
            mPrevPosition = mPosition;
            // The pose is saved before any integration, because the first integration below only
            // predicts where the body would go.
            savePosState();
            resetForces();
            updateFriction();
            updateMobileMovement();
            if (!IsSuspended) {
                updateImpulse();
            } else {
                SetRollSpeed(0.0);
                SetPitchAngle(0.0);
            }
            // Predictive integration: gravity, push-down, drag and steering move the body so
            // contacts can be probed where it would end up.
            mRigidbody.IntegrateForces(mTerrain.c());
            mRigidbody.IntegratePosition(mTerrain.c());
            // Diagnostic log output only during the first two used steps.
            if (mTerrain.NumberOfUsedSteps < 2) {
                Client.Logger.B(LogCat.PHYSICS, string.Concat(new object[] {
                        "StepPhysic, updateimpulse, step = ",
                        mTerrain.NumberOfUsedSteps,
                        "pos = ",
                        mRigidbody.Position
                    }), null);
            }
            // Logs raw bit patterns in hex so that exact double values can be compared between
            // runs.
            if (LogPositions) {
                Client.Logger.B(string.Format("mPrevPosition X={0,16:X} Y={1,16:X} Z={2,16:X}", System.BitConverter.DoubleToInt64Bits(mPrevPosition.aOo), System.BitConverter.DoubleToInt64Bits(mPrevPosition.aOP), System.BitConverter.DoubleToInt64Bits(mPrevPosition.aOp)), null);
                Client.Logger.B(string.Format("mPosition X={0,16:X} Y={1,16:X} Z={2,16:X}", System.BitConverter.DoubleToInt64Bits(mRigidbody.Position.aOo), System.BitConverter.DoubleToInt64Bits(mRigidbody.Position.aOP), System.BitConverter.DoubleToInt64Bits(mRigidbody.Position.aOp)), null);
            }
            if (!IsSuspended) {
                // The query at the predicted pose fills mHits with penetrating points; a miss
                // zeroes the body's velocity and returns before visual state, camera pose and
                // mVelocity are refreshed.
                HasGroundContact = updateBeamModelHeight();
                if (!HasGroundContact) {
                    SetVelocity(DoubleVector3.aOu);
                    ApplyEdgeForce(0.0);
                    return;
                }
                // Position, orientation and inertia go back to the saved pose, but velocity and
                // momentum from the predictive integration stay, so collision impulses act on the
                // predicted motion from the original pose.
                restoreRigidState();
                // Each pass reuses the same mHits but reads current point velocities, so later
                // passes add approach impulse only where points still move inward; advanced mode
                // runs three passes before and four after the second force integration.
                performCollisions();
                if (IsAdvanced) {
                    performCollisions();
                    performCollisions();
                }
                mRigidbody.IntegrateForces(mTerrain.c());
                if (IsAdvanced) {
                    performCollisions();
                    performCollisions();
                    performCollisions();
                    performCollisions();
                }
                mRigidbody.IntegratePosition(mTerrain.c());
                // Four-point mode: when the ground point was more than 0.1 above the body at the
                // predicted pose, the body is lifted by the excess, so an offset of 0.25 raises it
                // by 0.15.
                if (!IsAdvanced && mGroundHeightOffset > 0.1) {
                    mRigidbody.Position.aOP += mGroundHeightOffset - 0.1;
                }
            }
            if (mTerrain.NumberOfUsedSteps < 2) {
                Client.Logger.B(LogCat.PHYSICS, string.Concat(new object[] {
                        "StepPhysic, aftercollision, step = ",
                        mTerrain.NumberOfUsedSteps,
                        "pos = ",
                        mRigidbody.Position
                    }), null);
            }
            updateVisualAngle();
            // Runs before mVelocity is recomputed below, so the camera blend in warpTransform uses
            // the previous step's derived velocity.
            warpTransform();
            if (mTerrain.NumberOfUsedSteps < 2) {
                Client.Logger.B(LogCat.PHYSICS, string.Concat(new object[] {
                        "StepPhysic, updatetransform, step = ",
                        mTerrain.NumberOfUsedSteps,
                        "pos = ",
                        mRigidbody.Position
                    }), null);
            }
            mFlatForward = mRigidbody.Orientation.A(2);
            mFlatForward.aOP = 0.0;
            mPreviousVelocity = mVelocity;
            // Velocity from displacement: a move of 0.3 with a per-step value of 0.02 gives a
            // length of 15.
            mVelocity = (mPosition - mPrevPosition) * (1.0 / (mTerrain.c() * 1.0));
            // Needs mPreviousVelocity from the line above to estimate acceleration; the distance
            // and near flag are written through out parameters, and the return value becomes
            // mStuck.
            if (IsAdvanced) {
                updateVisualAnglesFor3D();
                SetStuck(computeGroundDistance(out mGroundDistance, out mIsNearGround));
            }
            // These copy the smoothed lateral values from updateImpulse; when suspended both were
            // set to zero earlier in this step.
            ForwardSpeed = GetRollSpeed();
            LateralSpeed = GetPitchAngle();
            if (mDebugObjectBoard != null) {
                mDebugTrack.A(mRigidbody.Position, mCameraPose);
            }
        }

        /// <summary>
        /// Returns false only when the query below the body finds nothing; a hit in another area
        /// returns true at once, and otherwise ground data is refreshed and mHits is rebuilt for
        /// this step.
        /// </summary>
        private bool updateBeamModelHeight()
        {
            DoubleVector3 offset = new DoubleVector3(0.0, 100.0, 0.0);
            // Vertical span of ±100 around the predicted body position, with the same mask that
            // project2dPoint uses.
            bool result = mTerrain.A(out mLastHit, mRigidbody.Position + offset, mRigidbody.Position - offset, 0xFFFFFFF0u, true);
            if (!result) {
                mMissedGroundCount++;
                return false;
            }
            if (mLastHit.BcQ.Bce != mAreaId) {
                return true;
            }
            if (result) {
                mMissedGroundCount = 0;
                mGroundPoint = mLastHit.Bcr;
                mSurfaceNormal = mLastHit.Bcq;
                // Linear map of Bcp: 0 gives −100, 0.5 gives 0 and 1 gives 100.
                SetFriction(mLastHit.Bcp * 200.0 - 100.0);
            }
            mHasCollision = false;
            mGroundHeightOffset = (mGroundPoint - mRigidbody.Position).aOP;
            mHits.Clear();
            if (IsAdvanced) {
                foreach (DoubleVector3 current in mTrackPoints) {
                    project2dPoint(mRigidbody.Orientation * current + mRigidbody.Position);
                }
            } else {
                DoubleVector3 gb = mRigidbody.Orientation.A(0);
                DoubleVector3 gb2 = mRigidbody.Orientation.A(2);
                DoubleVector3 gb3 = mSurfaceNormal;
                // Removing each axis's component along the surface normal leaves the side and
                // forward axes lying in the surface plane.
                DoubleVector3 gb4 = gb - DoubleVector3.a(gb, gb3) * gb3;
                gb4.B();
                DoubleVector3 gb5 = gb2 - DoubleVector3.a(gb2, gb3) * gb3;
                mGroundFrame = new Matrix3(gb4, gb3, gb5, true);
                foreach (DoubleVector3 current2 in mTrackPoints) {
                    project25dPoint(current2);
                }
            }
            return true;
        }

        /// <summary>
        /// Advanced mode: each world-space track point gets its own vertical query of ±1000; if the
        /// point is below the hit, depth is the Y gap, the stored point becomes the track point
        /// itself, and the hit's Bcq is kept as the contact normal.
        /// </summary>
        private void project2dPoint(DoubleVector3 point)
        {
            RaycastHit2 hit;
            DoubleVector3 offset = new DoubleVector3(0.0, 1000.0, 0.0);
            bool flag = mTerrain.A(out hit, point + offset, point - offset, 0xFFFFFFF0u, true);
            if (!flag) {
                return;
            }
            if (point.aOP < hit.Bcr.aOP) {
                hit.Bcp = hit.Bcr.aOP - point.aOP;
                hit.Bcr = point;
                mHits.Add(hit);
                mHasCollision = true;
            }
        }

        /// <summary>
        /// Four-point mode: instead of querying per point, maps the body-space point through
        /// mGroundFrame placed at mGroundPoint and compares its Y with the point's real world
        /// position; a plane height of 10.05 against a world Y of 10.0 records depth 0.05.
        /// </summary>
        private void project25dPoint(DoubleVector3 point)
        {
            RaycastHit2 hit = new RaycastHit2();
            DoubleVector3 gb = mGroundFrame * point;
            gb += mGroundPoint;
            DoubleVector3 worldPoint = mRigidbody.Orientation * point + mRigidbody.Position;
            hit.Bcr = worldPoint;
            hit.Bcq = mSurfaceNormal;
            if (worldPoint.aOP < gb.aOP) {
                hit.Bcp = gb.aOP - worldPoint.aOP;
                mHits.Add(hit);
                mHasCollision = true;
            }
        }

        /// <summary>
        /// Applies one impulse per recorded hit in list order using the body's current state, so
        /// earlier impulses in a pass change what later hits see.
        /// </summary>
        private void performCollisions()
        {
            foreach (RaycastHit2 current in mHits) {
                updateOneCollisionImpulse(current.Bcr, current.Bcq, current.Bcp);
            }
        }

        /// <summary>
        /// Solves for where motion along the velocity meets the plane through mGroundPoint: if
        /// offset.a(up) is 2 and velocity.a(up) is −4, distance is 0.5. Returns false when num is
        /// under 0.0001 as measured by MathUtil.e, or when distance is negative; isNear uses a
        /// limit of 3.
        /// </summary>
        private bool computeGroundDistance(out double distance, out bool isNear)
        {
            isNear = false;
            distance = 0.0;
            DoubleVector3 up = mSurfaceNormal;
            DoubleVector3 gb = mRigidbody.GetVelocity();
            DoubleVector3 groundPoint = mGroundPoint;
            double num = gb.a(up);
            if (MathUtil.e(num) < 0.0001) {
                return false;
            }
            distance = -((mRigidbody.Position - groundPoint).a(up) / num);
            if (distance < 0.0) {
                return false;
            }
            if (MathUtil.e(num) < 3.0) {
                isNear = true;
            }
            return true;
        }

        private void updateOneCollisionImpulse(DoubleVector3 point, DoubleVector3 normal, double depth)
        {
            if (!IsAdvanced) {
                DoubleVector3 gb = mRigidbody.Orientation.A(1);
                double num = getNormalMass(point, gb);
                DoubleVector3 gb2 = point - mRigidbody.Position;
                DoubleVector3 gb3 = mRigidbody.GetPointVelocity(gb2);
                double num2 = DoubleVector3.a(gb3, gb);
                // num3 is the negated velocity component along the axis; it is positive when the
                // contact point moves into the surface.
                double num3 = num2 * -1.0;
                depth = MathUtil.e(0.0, depth - 0.02);
                // Four-point mode: 0.075 of num × num3 while approaching, plus 50 per unit of
                // depth beyond a 0.02 allowance (depth 0.12 passes 0.10), all along the body's own
                // axis 1 rather than the hit normal.
                DoubleVector3 gb4 = num3 > 0.0 ? num * num3 * gb * 0.075 : DoubleVector3.aOu;
                gb4 += gb * depth * 50.0;
                mRigidbody.AddImpulseAt(gb2, gb4);
            } else {
                double num = getNormalMass(point, normal);
                DoubleVector3 gb2 = point - mRigidbody.Position;
                DoubleVector3 gb3 = mRigidbody.GetPointVelocity(gb2);
                double num2 = DoubleVector3.a(gb3, normal);
                double num3 = num2 * -1.0;
                // Advanced mode: an impulse of num × num3 along the hit normal, only while the
                // point approaches; there is no depth term here.
                if (num3 > 0.0) {
                    DoubleVector3 gb4 = num * num3 * normal;
                    mRigidbody.AddImpulseAt(gb2, gb4);
                }
            }
        }

        /// <summary>
        /// Torque is zeroed and force reset to gravity × mass every step, so forces never carry
        /// over from one step to the next.
        /// </summary>
        private void resetForces()
        {
            mRigidbody.Torque = DoubleVector3.aOu;
            if (!IsSuspended) {
                mRigidbody.SetForce(mGravity * mRigidbody.Mass);
            } else {
                mRigidbody.SetForce(DoubleVector3.aOu);
            }
        }

        /// <summary>
        /// Reciprocal of ComputeDamping for the lever arm from the body position to point along
        /// direction; both impulse models use it to size their impulses.
        /// </summary>
        private double getNormalMass(DoubleVector3 point, DoubleVector3 direction)
        {
            DoubleVector3 arm = point - mRigidbody.Position;
            double damping = mRigidbody.ComputeDamping(arm, direction);
            return 1.0 / damping;
        }

        private void restoreRigidState()
        {
            mRigidbody.InverseRotation = mSavedInverseRotation;
            mRigidbody.Position = mSavedPosition;
            mRigidbody.Orientation = mSavedOrientation;
            mRigidbody.WorldInverseInertia = mSavedWorldInverseInertia;
        }

        private void savePosState()
        {
            mSavedPosition = mRigidbody.Position;
            mSavedOrientation = mRigidbody.Orientation;
            mSavedInverseRotation = mRigidbody.InverseRotation;
            mSavedWorldInverseInertia = mRigidbody.WorldInverseInertia;
        }

        private void updateFriction()
        {
            if (mBalance > 1.0) {
                mBalance = 1.0;
            }
            if (mBalance < 0.0) {
                mBalance = 0.0;
            }
            // num is balance scaled to [0, 2]; a num3 of 2 is treated as 1, so num = 2 gives a
            // difference of 1.0 and state 2.
            double num = mBalance * 2.0;
            double num2 = 0.4;
            double num3 = MathUtil.j(num);
            if (num3 == 2.0) {
                num3 = 1.0;
            }
            // Hysteresis: the state changes only when num − num3 is below 0.4 or above 0.6; in
            // between, the previous state stays, so balance near 0.25 or 0.75 does not switch
            // profiles each step.
            if (num - num3 < num2) {
                mFrictionState = (int)num3;
            } else if (num - num3 > 1.0 - num2) {
                mFrictionState = (int)num3 + 1;
            }
            SkiProfile profile;
            // Non-advanced boards always follow mWeather; advanced boards do so only while
            // WeatherOverride is negative.
            if (!IsAdvanced || WeatherOverride < 0.0) {
                profile = mProfileTable.GetProfile(mWeather);
            } else {
                profile = mProfileTable.SampleProfile(WeatherOverride);
            }
            // Side friction, agility and the no-slip cap are per-state arrays; forward friction is
            // one value per profile.
            mSideFriction = profile.SideFriction[mFrictionState];
            mAgility = profile.Agility[mFrictionState];
            mMaxNoSlip = profile.NoSlipAccel[mFrictionState];
            mForwardFriction = profile.ForwardFriction;
            if (mTerrain.NumberOfUsedSteps < 2) {
                Client.Logger.B(LogCat.PHYSICS, string.Concat(new object[] {
                        "sidewardfrict ",
                        mSideFriction,
                        ", agility = ",
                        mAgility,
                        ", maxnoslip = ",
                        mMaxNoSlip,
                        ", state = ",
                        mFrictionState,
                        ", doublestate = ",
                        num
                    }), null);
            }
            // Extra drag grows with the state: state 0 gives 0, state 1 gives 0.52 / 0.52 = 1.0,
            // and state 2 gives 1.37 / 0.52 ≈ 2.63, so the air multiplier 1 + num4 × 1.9 is 1, 2.9
            // or about 6.0.
            double num4 = mFrictionState * 0.85 - 0.33;
            if (num4 < 0.0) {
                num4 = 0.0;
            }
            num4 /= 0.52;
            // Resetting from the defaults first keeps the multipliers from compounding across
            // steps.
            mAirFriction = IsAdvanced ? mDefaultAdvancedAirFriction : mDefaultAirFriction;
            mAirFriction *= 1.0 + num4 * 1.9;
            mJumpAirFriction = mDefaultJumpAirFriction * (1.0 + num4 * 1.9);
            // GlobalAirFriction 1 gives num5 = 1, and 1.5 gives 2.
            double num5 = (GlobalAirFriction - 1.0) * 2.0 + 1.0;
            mAirFriction *= num5;
            mJumpAirFriction *= num5;
            if (mTerrain.NumberOfUsedSteps < 2) {
                Client.Logger.B(LogCat.PHYSICS, string.Concat(new object[] {
                        "airfrict = ",
                        mAirFriction,
                        ", jumpairfrict = ",
                        mJumpAirFriction
                    }), null);
                Client.Logger.B(LogCat.PHYSICS, string.Concat(new object[] {
                        "globalairfrict1 = ",
                        GlobalAirFriction,
                        ", globalairfrict2 = ",
                        num5,
                        ", additionalfrict = ",
                        num4,
                        ", defaultmobile = ",
                        mDefaultAirFriction,
                        ", defaultjump = ",
                        mDefaultJumpAirFriction
                    }), null);
            }
        }

        private void updateMobileMovement()
        {
            double num = mTerrain.c();
            // Example: LeanInput 0.6 gives 0.2, which is 0.3 away from 0.5, so balance moves
            // toward it; LeanInput 0.1 gives 0.45, inside the 0.1 band, so balance relaxes toward
            // 0.5.
            double num2 = MathUtil.A((LeanInput * -1.0 + 1.0) * 0.5, 0.0, 1.0);
            if (MathUtil.e(num2 - 0.5) > 0.1) {
                // Moves by a fixed amount per call and can pass the target by up to one step; only
                // the relax branches below stop exactly at 0.5.
                if (num2 < mBalance) {
                    mBalance -= num * BalanceChangeRate;
                } else if (num2 > mBalance) {
                    mBalance += num * BalanceChangeRate;
                }
            } else if (mBalance > 0.5) {
                mBalance -= num * BalanceChangeRate;
                if (mBalance < 0.5) {
                    mBalance = 0.5;
                }
            } else {
                mBalance += num * BalanceChangeRate;
                if (mBalance > 0.5) {
                    mBalance = 0.5;
                }
            }
            // While support lasts, balance rises by three times the per-step value up to 0.33 of
            // accumulated time, then falls by one times it until 1.0.
            if (mSupportTime > 0.0) {
                if (mSupportTime <= 0.33) {
                    mBalance += num * 3.0;
                } else if (mSupportTime < 1.0) {
                    mBalance -= num;
                }
            }
            // The result is passed through MathUtil.F(1.0, …) and MathUtil.e(0.0, …) before being
            // published as BalanceState.
            mBalance = MathUtil.F(1.0, mBalance);
            mBalance = MathUtil.e(0.0, mBalance);
            BalanceState = mBalance;
        }

        private void updateVisualAngle()
        {
            // Carving and turn angle take the previous step's flag and edge angle before either is
            // updated below, so both lag by one step.
            SetCarving(IsOnSurface());
            SetTurnAngle(GetEdgeAngle());
            if (!IsOnSurface()) {
                // mOnSurface is set only once body Y exceeds ground Y plus mLiftOffHeight, so with
                // ground at 10 in advanced mode the body must pass 10.3; the lift-off position is
                // kept and the edge angle reset.
                if (mRigidbody.Position.aOP > mGroundPoint.aOP + mLiftOffHeight) {
                    SetOnSurface(true);
                    mLiftOffPoint = mRigidbody.Position;
                    SetEdgeAngle(0.0);
                }
            } else if (!mHasCollision) {
                // While mOnSurface stays set and no contact is found, the edge angle follows C()
                // of the offset from the lift-off point.
                SetEdgeAngle((mLiftOffPoint - mRigidbody.Position).C());
            } else {
                // The first contact after lift-off clears the flag; in four-point mode an edge
                // angle above 30 arms the push-down for the next updateImpulse.
                SetOnSurface(false);
                SetEdgeAngle((mLiftOffPoint - mRigidbody.Position).C());
                if (!IsAdvanced && GetEdgeAngle() > 30.0) {
                    mTriggerPushDown = true;
                }
            }
        }

        private void updateVisualAnglesFor3D()
        {
            // Finite-difference acceleration; after SetVelocity both velocities are equal, so that
            // step adds zero change.
            DoubleVector3 acceleration = (mVelocity - mPreviousVelocity) * (1.0 / mTerrain.c());
            mSmoothedAcceleration = mSmoothedAcceleration * 0.92 + acceleration * 0.08;
            DoubleVector3 gb = mRigidbody.Orientation.A(0);
            DoubleVector3 gb2 = mRigidbody.Orientation.A(1);
            // gb3 starts as the smoothed acceleration plus 19.62 on Y and is then changed by
            // gb3.A(1, 9.81) and B() before it is used as the lean reference.
            DoubleVector3 gb3 = mSmoothedAcceleration + new DoubleVector3(0.0, 19.62, 0.0);
            DoubleVector3 gb4 = gb - gb.A(1) * DoubleVector3.aOU;
            gb3.A(1, 9.81);
            gb4.B();
            gb3.B();
            double num = DoubleVector3.a(gb4, gb3);
            double num2 = gb3.A(1);
            double num3 = DoubleVector3.a(gb4, gb2);
            double num4 = gb2.A(1);
            double num5 = MathUtil.D(num4, num3);
            // Lean target: the deviation of MathUtil.D(num2, num) from π/2, scaled by 0.3 and
            // re-centred, then held within 0.2π to 0.8π by the two ifs; a D result of 2.07 gives
            // about 1.72.
            double num6 = (MathUtil.D(num2, num) - 1.57079632675) * 0.3 + 1.57079632675;
            if (num6 > 2.5132741228000004) {
                num6 = 2.5132741228000004;
            }
            if (num6 < 0.6283185307000001) {
                num6 = 0.6283185307000001;
            }
            // Slow smoothing (0.94 old, 0.06 new) keeps the lean from following single-step
            // spikes.
            mSmoothedLeanAngle = mSmoothedLeanAngle * 0.94 + num6 * 0.06;
            double num7 = mSmoothedLeanAngle - num5;
            double num8 = 0.7853981852531433;
            // Yaw rate is the gap between the smoothed lean and MathUtil.D(num4, num3), in units
            // of π/4, so a gap of 0.3927 gives 0.5; in advanced mode this replaces the value set
            // in updateImpulse.
            SetYawRate(num7 / num8);
        }

        private void updateImpulse()
        {
            double num = mTerrain.c();
            double num2 = 1.0 / num;
            NetForce = DoubleVector3.aOu;
            BrakeAmount = 0.0;
            DoubleVector3 gb = mRigidbody.Orientation.A(0);
            DoubleVector3 gb2 = mRigidbody.Orientation.A(2);
            DoubleVector3 velocity = mRigidbody.GetVelocity();
            if (mDebugObjectCube != null) {
                mDebugObjectCube.transform.rotation = Quaternion.FromToRotation(Vector3.up, gb.A());
                DoubleVector3 gb3 = GetGroundPoint();
                gb3.aOP += 1.0;
                mDebugObjectCube.transform.position = gb3.A();
            }
            DoubleVector3 normal = GetSurfaceNormal();
            bool flag = !IsOnSurface();
            DoubleVector3 direction = velocity;
            double num3 = direction.B();
            // Spin at the start of the step, computed as WorldInverseInertia × AngularMomentum; it
            // feeds the lift value and the opposing torque at the end.
            DoubleVector3 gb4 = mRigidbody.WorldInverseInertia * mRigidbody.AngularMomentum;
            if (HasSupport > 0.0) {
                mSupportTime += num;
            } else {
                mSupportTime = 0.0;
            }
            if (mTriggerPushDown) {
                mTriggerPushDown = false;
                mPushDownTimer = PushDownDuration;
            }
            // The decrement comes before the check, so a fresh 0.3 first applies with 0.3 minus
            // one step's value left.
            if (mPushDownTimer > 0.0) {
                mPushDownTimer -= num;
            }
            if (mPushDownTimer > 0.0) {
                mRigidbody.AddForce(normal * -1.0 * mRigidbody.Mass * DownForceFactor);
            }
            // Front axis with its surface-normal component removed; it is refreshed even while
            // mOnSurface is set, and warpTransform reads it.
            mSlideDirection = gb2 - DoubleVector3.a(gb2, normal) * normal;
            if (flag) {
                // Between 0.7 and 1.0 of accumulated support time, an extra 7 × mass presses the
                // body into the surface and IsSkiBraking is raised.
                if (mSupportTime > 0.7 && mSupportTime < 1.0) {
                    mRigidbody.AddForce(normal * -1.0 * mRigidbody.Mass * 7.0);
                    IsSkiBraking = true;
                } else {
                    IsSkiBraking = false;
                }
                DoubleVector3 gb5 = gb - DoubleVector3.a(gb, normal) * normal;
                gb5.B();
                // In advanced mode updateVisualAnglesFor3D overwrites this yaw rate later in the
                // same step.
                SetYawRate(-gb5.aOP);
                // Velocity along the surface-projected side axis gb5, taken from momentum times
                // inverse mass.
                double num4 = DoubleVector3.a(mRigidbody.Momentum, gb5) * mRigidbody.InverseMass;
                // Steering amount per step: agility 30, a random value of 0.5 and a per-step value
                // of 0.02 give 30.5 × π/180 × 0.02 ≈ 0.0106.
                double num5 = (mAgility + mRandom.NextDouble()) * 3.1415926535 / 180.0 * num;
                DoubleVector3 gb6 = mRigidbody.Orientation * mRigidbody.Inertia * mRigidbody.InverseRotation * normal * num5;
                double num6 = ManualTurnRate != 0.0 ? ManualTurnRate : TurnRate;
                double num7 = MathUtil.A(num6, -1.0, 1.0);
                DoubleVector3 gb7 = gb6 * num7;
                // Multiplying by num2 (1 divided by the per-step value) turns the per-step amount
                // into a torque rate for integration.
                mRigidbody.Torque += gb7 * num2;
                DoubleVector3 gb8 = mRigidbody.Inertia * DoubleVector3.aOU * num5 * num7 * num2;
                DoubleVector3 gb9 = mRigidbody.InverseRotation * gb4;
                SetLiftForce(gb9.aOP);
                // For TurnRate-driven turns only: estimates a turn value num8 from the current
                // spin and the spin this turn would add, passes it through MathUtil.F/e with ±2,
                // and adds torque for num8 − num7 (num7 0.5 and num8 1.2 add 0.7 × gb6).
                if (num7 != 0.0 && ManualTurnRate == 0.0) {
                    DoubleVector3 gb10 = mRigidbody.InverseInertia * gb8 / 2.0;
                    DoubleVector3 gb11 = gb10 - gb9;
                    double num8 = ((gb11 * num2 + gb9 * 2.0) / (num2 * num5)).aOP;
                    num8 = MathUtil.F(2.0, num8);
                    num8 = MathUtil.e(-2.0, num8);
                    double num9 = num8 - num7;
                    if (num9 != 0.0) {
                        DoubleVector3 gb12 = gb6 * num9;
                        mRigidbody.Torque += gb12 * num2;
                    }
                }
                // num11 is side friction proportional to lateral speed; num12 is the acceleration
                // that would cancel lateral speed in one step, capped at 9.81 × mMaxNoSlip.
                double sideFriction = mSideFriction;
                double num10 = 9.81 * mMaxNoSlip;
                double num11 = -num4 * sideFriction;
                double frictionAmount = MathUtil.e(num11);
                double num12 = -num4 * num2;
                double num13 = MathUtil.e(num12);
                if (num13 > num10) {
                    // Scales num12 down to the cap while keeping its sign: a num13 of 25 against a
                    // cap of 19.62 multiplies num12 by 19.62 / 25.
                    num12 = num12 * num10 / num13;
                    num13 = num10;
                }
                double num14;
                // The candidate with the larger num13 or frictionAmount value is used, so friction
                // can exceed the one-step cancelling amount only when num11 is larger.
                if (num13 > frictionAmount) {
                    num14 = num12;
                } else {
                    num14 = num11;
                }
                NetForce += num14 * gb5;
                double num15 = DoubleVector3.a(mSlideDirection, velocity);
                // Forward friction opposes the velocity component along the slide direction,
                // scaled by the profile's forward friction.
                NetForce += mSlideDirection * -1.0 * num15 * mForwardFriction;
                BrakeAmount = MathUtil.e(num14);
                // Exponential smoothing: a constant num14 of −10 moves roll speed from 0 to −1
                // after one step and to about −6.5 after ten.
                SetRollSpeed(GetRollSpeed() * 0.9 + num14 * 0.1);
                SetPitchAngle(GetPitchAngle() * 0.9 + num12 * 0.1);
                SetSpeedSmooth(GetRollSpeed());
                // Quadratic drag: num3 is the value direction.B() returned for the velocity, and
                // it enters squared.
                NetForce += -num3 * num3 * mAirFriction * direction;
            } else {
                // While mOnSurface is set, only drag acts, using the jump coefficient (base 0.0015
                // against 0.00025 or 0.00075); there is no steering and no side or forward
                // friction.
                NetForce += -num3 * num3 * mJumpAirFriction * direction;
            }
            ApplyImpulse(NetForce);
            // Torque opposing twice the start-of-step spin gb4, mapped through the world inertia.
            mRigidbody.Torque -= mRigidbody.Orientation * mRigidbody.Inertia * mRigidbody.Orientation.d() * (gb4 * 2.0);
        }

        private void warpTransform()
        {
            mPosition = mRigidbody.Position;
            // Rigid mode: forward starts as body axis 2 and, when b() of mSlideDirection is
            // non-zero, is blended toward it by DoubleVector3.A with (mVelocity.C() − 11) / 10
            // passed through MathUtil.e(0.2, …) and MathUtil.F(0.75, …); a C() of 16 gives 0.5
            // before those calls.
            if (UseRigidPhysics) {
                DoubleVector3 gb = mRigidbody.Orientation.A(2);
                DoubleVector3 gb2 = mRigidbody.Orientation.A(1);
                if (mSlideDirection.b() != 0.0) {
                    double num = (mVelocity.C() - 11.0) / 10.0;
                    num = MathUtil.e(0.2, num);
                    num = MathUtil.F(0.75, num);
                    gb = DoubleVector3.A(gb, mSlideDirection, num);
                }
                DoubleVector3 gb3 = gb;
                // The basis is rebuilt from body axis 1 and the chosen forward, then converted
                // into mCameraPose.
                DoubleVector3 gb4 = DoubleVector3.A(gb2, gb3);
                gb4.B();
                DoubleVector3 gb5 = DoubleVector3.A(gb3, gb4);
                DoubleMatrix3 basis = new DoubleMatrix3(ref gb4, ref gb5, ref gb3, false);
                Orientation.A(ref basis, out mCameraPose);
            } else {
                // Otherwise the camera pose comes straight from the body orientation.
                mCameraPose = mRigidbody.Orientation.B();
            }
        }

        /// <summary>
        /// Value copy of the step state; values such as mAirFriction, mAgility and mSideFriction
        /// are not stored because updateFriction recomputes them on every step.
        /// </summary>
        public struct BoardSnapshot {
            public double SavedBalanceState;
            public bool SavedOnGround;
            public bool SavedOnSurface;
            public bool SavedCarving;
            public double SavedTurnAngle;
            public double SavedEdgeAngle;
            public bool SavedSkiBraking;
            public double SavedBrakeAmount;
            public double SavedPitchAngle;
            public double SavedRollSpeed;
            public double SavedYawRate;
            public bool SavedSuspended;
            private double pushDownTimer;
            private double settingsFactor;
            private DoubleVector3 surfaceNormal;
            private DoubleVector3 groundPoint;
            private double supportTime;
            private double smoothedLeanAngle;
            private DoubleVector3 previousVelocity;
            private DoubleVector3 liftOffPoint;
            private int missedGroundCount;
            private int frictionState;
            private DoubleVector3 position;
            private DoubleVector3 prevPosition;
            private MultiplyWithCarryRandom random;
            private Orientation cameraPose;
            private RigidBody body;
            private SkiSettings settings;
            private DoubleVector3 smoothedAcceleration;
            private DoubleVector3 velocity;
            private double balance;

            /// <summary>
            /// The board keeps its own RigidBody and generator instances and receives values
            /// through CopyFrom, so a reference from GetBody still points at the board's body;
            /// SetBoard at the end rebuilds the profile table from the saved settings.
            /// </summary>
            public void ApplyTo(BoardPhysics board)
            {
                board.BalanceState = SavedBalanceState;
                board.HasGroundContact = SavedOnGround;
                board.SetOnSurface(SavedOnSurface);
                board.SetCarving(SavedCarving);
                board.SetTurnAngle(SavedTurnAngle);
                board.SetEdgeAngle(SavedEdgeAngle);
                board.IsSkiBraking = SavedSkiBraking;
                board.BrakeAmount = SavedBrakeAmount;
                board.SetPitchAngle(SavedPitchAngle);
                board.SetRollSpeed(SavedRollSpeed);
                board.SetYawRate(SavedYawRate);
                board.IsSuspended = SavedSuspended;
                board.mPushDownTimer = pushDownTimer;
                board.mSurfaceNormal = surfaceNormal;
                board.mGroundPoint = groundPoint;
                board.mSupportTime = supportTime;
                board.mSmoothedLeanAngle = smoothedLeanAngle;
                board.mPreviousVelocity = previousVelocity;
                board.mLiftOffPoint = liftOffPoint;
                board.mMissedGroundCount = missedGroundCount;
                board.mPosition = position;
                board.mPrevPosition = prevPosition;
                board.mFrictionState = frictionState;
                board.mRandom.CopyFrom(random);
                board.mCameraPose = cameraPose;
                board.mRigidbody.CopyFrom(body);
                board.mSmoothedAcceleration = smoothedAcceleration;
                board.mVelocity = velocity;
                board.mBalance = balance;
                board.mSettings = new SkiSettings(settings);
                board.mSettingsFactor = settingsFactor;
                board.SetBoard(settings, settingsFactor);
            }

            /// <summary>
            /// Creates a new generator, RigidBody and SkiSettings for the snapshot from the board's
            /// objects, so later steps on the board do not act on the snapshot's objects.
            /// </summary>
            public void CaptureFrom(BoardPhysics board)
            {
                SavedBalanceState = board.BalanceState;
                SavedOnGround = board.HasGroundContact;
                SavedOnSurface = board.IsOnSurface();
                SavedCarving = board.IsCarving();
                SavedTurnAngle = board.GetTurnAngle();
                SavedEdgeAngle = board.GetEdgeAngle();
                SavedSkiBraking = board.IsSkiBraking;
                SavedBrakeAmount = board.BrakeAmount;
                SavedPitchAngle = board.GetPitchAngle();
                SavedRollSpeed = board.GetRollSpeed();
                SavedYawRate = board.GetYawRate();
                SavedSuspended = board.IsSuspended;
                pushDownTimer = board.mPushDownTimer;
                surfaceNormal = board.mSurfaceNormal;
                groundPoint = board.mGroundPoint;
                supportTime = board.mSupportTime;
                smoothedLeanAngle = board.mSmoothedLeanAngle;
                previousVelocity = board.mPreviousVelocity;
                liftOffPoint = board.mLiftOffPoint;
                missedGroundCount = board.mMissedGroundCount;
                position = board.mPosition;
                prevPosition = board.mPrevPosition;
                frictionState = board.mFrictionState;
                random = new MultiplyWithCarryRandom();
                random.CopyFrom(board.mRandom);
                cameraPose = board.mCameraPose;
                body = new RigidBody(board.mRigidbody);
                smoothedAcceleration = board.mSmoothedAcceleration;
                velocity = board.mVelocity;
                balance = board.mBalance;
                settings = new SkiSettings(board.mSettings);
                settingsFactor = board.mSettingsFactor;
            }
        }
    }
}
