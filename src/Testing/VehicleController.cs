/*
 * Drives a VehicleBase from pedal, steering, handbrake and lock inputs. Position allocates and
 * wires the body, wheels, drivetrain, tyres and brakes in order, then marks the vehicle activated;
 * Orientation detaches them again. On each Update after activation, inputs become throttle, brake
 * level, gear and steering. Wheels, engine, tyres and brakes then run in a fixed order. Finally
 * body.A settings are chosen from how long the tyres have been off the ground. LockRequested
 * switches the enabled state, and while enabled the gearbox sits in neutral with full brake.
 */
using System;
using System.Linq;
using Client;
using Pipes;
using AchievementsAndAds;

namespace Testing {
    public class VehicleController : VehicleBase {
        private const float BaseDragCoefficient = 0.4f;
        private const float AutoBrakeSpeed = 3.5f;
        private const float RollingDragCoefficient = 0.4f;
        private const float StopThreshold = 0.05f;
        private const float BrakeRampRate = 2f;
        public float ReverseInput;
        public float HandbrakeInput;
        public bool LockRequested;
        /// <summary>
        /// Copied to steerInput on each unlocked step; a positive value marks the vehicle active.
        /// </summary>
        public float EngineInput;
        /// <summary>
        /// ForwardInput and ReverseInput act as throttle and brake when going forward, and swap
        /// roles while isReversing is set.
        /// </summary>
        public float ForwardInput;
        /// <summary>
        /// ProcessInput recomputes this each step: it is true when steering is positive, a pedal is
        /// pressed or braking is under way.
        /// </summary>
        public bool IsActive = true;
        /// <summary>
        /// Reset copies this to Gearbox.BDw. While unlocked, BDw is also set once Engine.BDM
        /// reaches 1 and this is true.
        /// </summary>
        public bool AutoNeutral = true;
        private bool aerodynamicsEnabled;
        /// <summary>
        /// Ramps from 0 toward 1 while braking and drops to 0 when brake input goes away.
        /// ComputeBrakeTorque uses it unless a full brake applies.
        /// </summary>
        private float brakeLevel;
        private J.Jl bodyShape;
        private J.Jl placedShape;
        /// <summary>
        /// Sum of DriveSettings.Bdj and EngineSettings.FrictionFactor added during setup. Reset
        /// leaves it alone, so each successful setup run adds to it again. It feeds the speed bonus
        /// in UpdateEffectiveSpeed.
        /// </summary>
        private float gripSum;
        private float brakeInput;
        private bool handbrakeEngaged;
        private float steerInput;
        private float throttleInput;
        private bool isReversing;
        /// <summary>
        /// Last nonzero throttle. It keeps its value when the throttle returns to 0 and is
        /// published as Snapshot.SteerLimit.
        /// </summary>
        private float lastThrottle;

        public VehicleController(J.IClock clock) : base(clock) {
            
        }

        public override void StepPhysics(float deltaTime) {
            this.StepInternal(deltaTime);
        }

        /// <summary>
        /// Clears the controller's input state before base.Reset, and the gearbox's BDw returns to
        /// AutoNeutral.
        /// </summary>
        public override void Reset() {
            this.throttleInput = 0;
            this.brakeInput = 0;
            this.steerInput = 0;
            this.handbrakeEngaged = false;
            this.lastThrottle = 0;
            this.brakeLevel = 0;
            this.isReversing = false;
            this.aerodynamicsEnabled = false;
            if (Gearbox != null) {
                this.Gearbox.BDw = this.AutoNeutral;
            }
            base.Reset();
        }

        /// <summary>
        /// Extra work happens only on the change from enabled to disabled, which ProcessInput
        /// treats as leaving the locked state. A gearbox in gear 0 is put into gear 1, Engine.BDM
        /// is set to 0.01, and engine.A is called with the settings' BDU minus 500 and 30. A
        /// gearbox already in gear is left alone.
        /// </summary>
        public override void SetEnabled(bool enabled) {
            bool unlocking = base.IsEnabled() && !enabled;
            if (unlocking) {
                if (this.Engine != null && this.Gearbox != null) {
                    J.Engine engine = this.Engine;
                    J.Gearbox gearbox = this.Gearbox;
                    if (!(gearbox.BDW != 0)) {
                        gearbox.BDW = 1;
                        engine.BDM = 0.01f;
                        var engineSettings = engine.BDm;
                        engine.A(engineSettings.BDU - 500f, 30f);
                    }
                } else {
                    Logger.Error("MVVehicleV1 SetLock: engine or gearbox missing.", null);
                }
            }
            base.SetEnabled(enabled);
        }
        public override void Update(float timeStep) {
            // base.Update runs even when the vehicle is not activated, so pose and snapshot stay
            // current for an idle vehicle.
            base.Update(timeStep);
            J.TrackCollider body = base.Body();

            bool inactive = !this.IsActivated;
            if (inactive) {
                return;
            }
            // ProcessInput must run first because every later step reads the throttle, brake and
            // steer values it sets.
            this.ProcessInput(timeStep);
            body.A();
            this.Engine.BDn = IsSlowed;
            // EffectiveSpeed is refreshed before steering and tyres because both scale by it.
            this.UpdateEffectiveSpeed();
            this.UpdateWheels(timeStep);
            this.UpdateSteering(timeStep);
            this.UpdateThrottle(timeStep);
            // BdA is zeroed before the engine update and UpdateTyres add to it, so torque from the
            // previous step does not carry into this one.
            for (int i = 0; i < 4; i++) {
                this.Contacts[i].BdA = 0f;
            }
            this.Engine.Update(timeStep);
            this.UpdateTyres(timeStep);
            this.IntegrateWheels(timeStep);
            this.Engine.A(timeStep);
            this.ApplyDrag(timeStep);

            if (aerodynamicsEnabled) {
                this.ApplyAerodynamics();
            }

            // The ground timers are updated after the tyre steps, so the branch below sees this
            // step's contacts.
            base.UpdateGroundContact(timeStep);
            bool allGrounded = true;

            for (int i = 0; i < 4; i++) {
                allGrounded &= this.Contacts[i].HasContact;
            }
            // Branches are tried in order: off the ground for more than StopThreshold (0.05 s);
            // then all four grounded with the handbrake; then not fully grounded for less than 0.2
            // s. Anything else gets the airborne values. For example, one wheel lifted for 0.3 s
            // while another touches falls to the last branch.
            if (this.TimeWithoutContact > StopThreshold) {
                body.A(0.0, 0.40000000596046448);
                body.A(0.5);
            } else if (allGrounded && this.handbrakeEngaged) {
                body.A(0.0, 0.0);
                body.A(0.0);
            } else if (this.TimeNotFullyGrounded < 0.2f) {
                body.A(0.0, 0.20000000298023224);
                body.A(0.0);
            } else {
                body.A(0.0, 0.40000000596046448);
                body.A(0.5);
            }
        }

        /// <summary>
        /// Adds controller values under the snapshot's field names: lastThrottle in SteerLimit,
        /// brakeLevel in SteeringTorque and isReversing in IsGrounded. Nothing is added when the
        /// base recorded nothing.
        /// </summary>
        protected override bool SnapshotState(float deltaTime) {
            bool captured = base.SnapshotState(deltaTime);
            if (!captured) {
                return false;
            }
            this.Snapshot.SteerLimit = lastThrottle;
            this.Snapshot.SteeringTorque = this.brakeLevel;
            this.Snapshot.IsGrounded = this.isReversing;
            return true;
        }

        /// <summary>
        /// This has the same name and no parameters as VehicleBase.Position, so it hides that
        /// accessor. Callers holding a VehicleController get this setup, and callers holding a
        /// VehicleBase get the cached position. Any failed step returns false before IsActivated is
        /// set, and parts created before the failure stay assigned.
        /// </summary>
        public virtual bool Position() {
            bool succeeded = this.InitializeConfig();
            if (!succeeded) {
                return false;
            }
            succeeded = this.CreateComponents();
            if (!succeeded) {
                return false;
            }
            base.Context().A(base.Body());
            this.IsActivated = true;
            this.Reset();
            return true;
        }
        /// <summary>
        /// Also hides the base accessor of the same name. It drops the contacts, wheels, gearbox,
        /// engine and both differentials, unregisters the body through Context().B and clears its
        /// Bcg.
        /// </summary>
        public virtual bool Orientation() {
            for (int i = 0; i < 4; i++) {
                this.Contacts[i] = null;
                this.Wheels[i] = null;
            }
            this.Gearbox = null;
            this.Engine = null;
            this.Differentials[0] = null;
            this.Differentials[1] = null;
            base.Context().B(base.Body());
            base.Body().Bcg = null;
            return true;
        }

        /// <summary>
        /// Gets the brake's torque for the requested amount, then passes it through MathUtil.F
        /// against a limit built from the wheel's spin ω. The limit is ω² divided by the tyre's
        /// a(), by its B() and by the time step, plus the BdA already on the tyre, all sent through
        /// MathUtil.e. For example, ω 10 with a()·B() of 2 and dt 0.02 gives 100/2/0.02 = 2500
        /// before BdA. The sign of the result opposes the spin, and ω of exactly 0 gets -1.
        /// </summary>
        private float ComputeBrakeTorque(float deltaTime, TyreModelBase tyre, J.Ju brake, bool fullBrake) {
            if (this.Config == null) {
                return 0f;
            }
            // A full brake uses 1, and otherwise the ramped brakeLevel applies. At 0 the brake is
            // not queried at all.
            float brakeAmount = fullBrake ? 1f : this.brakeLevel;
            if (brakeAmount == 0f) {
                return 0f;
            }
            float torque = brake.A(brakeAmount, deltaTime);
            float angularVelocity = tyre.WheelAngularVelocity;
            float angularVelocitySquared = angularVelocity * angularVelocity;
            float direction = (angularVelocity >= 0f) ? -1f : 1f;
            float limit = angularVelocitySquared / ((J.JX)tyre).a() / ((J.JX)tyre).B() / deltaTime;
            limit += tyre.BdA;
            limit = (float)MathUtil.e((double)limit);
            torque = (float)MathUtil.F((double)limit, (double)torque);
            float result = torque * direction;
            return result;
        }

        private bool InitializeConfig() {
            if (this.Config == null) {
                return false;
            }
            this.ApplyConfig();
            return true;
        }

        private void ApplyConfig() { }

        /// <summary>
        /// Every part is allocated before any wiring because each setup step links to parts made
        /// for the others: wheels take their contacts, differentials take contact pairs and tyres
        /// take differentials. The first step that fails stops the chain.
        /// </summary>
        private bool CreateComponents() {
            if (this.Config == null) {
                return false;
            }
            for (int i = 0; i < 4; i++) {
                this.Wheels[i] = new J.WheelSim();
                this.Contacts[i] = new BrushTyreModel();
            }
            for (int j = 0; j < 2; j++) {
                this.Differentials[j] = new J.Differential();
                this.Shafts[j] = new J.Ju();
            }
            this.Gearbox = new J.Gearbox();
            this.Engine = new J.Engine();
            if (!this.CreateBody()) {
                return false;
            }
            if (!this.SetupWheels()) {
                return false;
            }
            if (!this.SetupDrivetrain()) {
                return false;
            }
            if (!this.SetupTyres()) {
                return false;
            }
            if (!this.ValidateSetup()) {
                return false;
            }
            return true;
        }

        private bool ValidateSetup() {
            if (this.Config == null) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// With a Chassis the shape comes from it; otherwise a box of BodySize is built. Both place
        /// the shape at WheelAnchor minus Offset, and PlaceOnGround adds Config.Offset to the
        /// ground position.
        /// </summary>
        private bool CreateBody() {
            if (this.Config == null) {
                return false;
            }
            if (this.Config.Chassis != null) {
                this.placedShape = base.Context().Bcu.A(this.Config.Chassis, this.Config.WheelAnchor - this.Config.Offset, default(AchievementsAndAds.Orientation));
                this.SetBody(base.Context().A(this.placedShape, false, false));
                if (Config.BodyBounds.aOo == 0 && Config.BodyBounds.aOP == 0 && Config.BodyBounds.aOp == 0) {
                    float mass = Config.VehicleMass;
                    DoubleVector3 inertia = J.JM.A(Config.BodySize, mass);

                    Body().A((double)mass, inertia);
                } else {
                    float mass = Config.VehicleMass;
                    DoubleVector3 inertia = J.JM.A(Config.BodyBounds, mass);

                    Body().A((double)mass, inertia);
                }
            } else {
                // The size is rejected only when all three components are 0 or less, so a size
                // with one positive component passes.
                if (0 >= Config.BodySize.aOo && 0 >= Config.BodySize.aOP && 0 >= Config.BodySize.aOp) {
                    Logger.A("Invalid body size for tensor calculation (col-box set up)");
                    return false;
                }

                DoubleVector3 size = Config.BodySize;
                float mass = Config.VehicleMass;
                this.bodyShape = base.Context().Bcu.A(size);
                this.placedShape = base.Context().Bcu.A(this.bodyShape, Config.WheelAnchor - Config.Offset, default(AchievementsAndAds.Orientation));
                this.SetBody(base.Context().A(this.placedShape, false, false));
                // The box is built from BodySize; its inertia uses BodyBounds, or BodySize when all
                // three BodyBounds components are zero.
                bool boundsUnset = Config.BodyBounds.aOo == 0 && Config.BodyBounds.aOP == 0 && Config.BodyBounds.aOp == 0;
                DoubleVector3 inertia = J.JM.A(boundsUnset ? Config.BodySize : Config.BodyBounds,
                    (double)mass);

                Body().A(mass, inertia);
            }
            // Both paths end here: Body().B gets 0.1, and Body().A gets 0 and MinSpeedForCut.
            Body().B(0.10000000149011613);
            Body().A(0, Config.MinSpeedForCut);
            this.IsBodyUnset = false;
            return true;
        }

        /// <summary>
        /// Every wheel shares the same DriveSettings, and WheelPositions needs at least four
        /// entries or the indexing throws.
        /// </summary>
        private bool SetupWheels() {
            if (this.Config == null) {
                return false;
            }
            J.JY driveSettings = this.Config.DriveSettings;
            this.gripSum += driveSettings.Bdj;
            for (int i = 0; i < 4; i++) {
                J.WheelSim wheel = this.Wheels[i];
                wheel.A(driveSettings, this.Contacts[i], (VehicleBase)this);
                wheel.Bde = this.Config.WheelPositions[i];
            }
            return true;
        }

        /// <summary>
        /// Engine output 0 feeds the gearbox, and DriveType picks what the gearbox feeds. Bdu gives
        /// the rear only, value 0 gives the front only, and BdV gives the front on output 0 and the
        /// rear on output 1. Any other value leaves the gearbox unconnected. The front differential
        /// joins contacts 0 and 1, and the rear joins 2 and 3.
        /// </summary>
        private bool SetupDrivetrain() {
            if (this.Config == null) {
                return false;
            }
            J.Differential frontDifferential = this.Differentials[0];
            J.Differential rearDifferential = this.Differentials[1];
            frontDifferential.A((VehicleBase)this);
            frontDifferential.A((TyreModelBase)this.Contacts[0], (TyreModelBase)this.Contacts[1]);
            rearDifferential.A((VehicleBase)this);
            rearDifferential.A((TyreModelBase)this.Contacts[2], (TyreModelBase)this.Contacts[3]);
            J.JZ gearboxSettings = this.Config.GearboxSettings;
            frontDifferential.BDj = this.Config.FinalDriveRatio;
            rearDifferential.BDj = this.Config.FrontSteerLimit;
            frontDifferential.BDI = gearboxSettings.BdP;
            rearDifferential.BDI = gearboxSettings.Bdp;
            this.Engine.A((VehicleBase)this);
            this.Gearbox.A((VehicleBase)this);
            // UpdateTyres requests the full brake amount on tyres whose differential has BDi set
            // while the handbrake is engaged.
            rearDifferential.BDi = true;
            this.Engine.A(0, (J.JX)this.Gearbox);
            if (this.Config.DriveType == J.JZ.jA.Bdu) {
                this.Gearbox.A(0, (J.JX)rearDifferential);
            } else if ((int)this.Config.DriveType == 0) {
                this.Gearbox.A(0, (J.JX)frontDifferential);
            } else if (this.Config.DriveType == J.JZ.jA.BdV) {
                this.Gearbox.A(0, (J.JX)frontDifferential);
                this.Gearbox.A(1, (J.JX)rearDifferential);
            }
            return true;
        }

        /// <summary>
        /// Each BrushTyreModel is attached to the front differential for indices 0 and 1 and to the
        /// rear for 2 and 3; other contact types are skipped. Both brake shafts get the same Brakes
        /// settings and differ only in BDK, false for the front and true for the rear.
        /// </summary>
        private bool SetupTyres() {
            if (this.Config == null) {
                return false;
            }
            TyreSettings tyreSettings = this.Config.EngineSettings;
            this.gripSum += tyreSettings.FrictionFactor;
            for (int i = 0; i < 4; i++) {
                BrushTyreModel tyre;
                if ((tyre = (this.Contacts[i] as BrushTyreModel)) != null) {
                    J.Differential differential = (i < 2) ? this.Differentials[0] : this.Differentials[1];
                    tyre.Attach(differential, tyreSettings);
                }
            }
            J.JV brakeSettings = this.Config.Brakes;
            this.Shafts[0].A(brakeSettings);
            this.Shafts[0].BDK = false;
            this.Shafts[1].A(brakeSettings);
            this.Shafts[1].BDK = true;
            return true;
        }

        /// <summary>
        /// Runs only when aerodynamicsEnabled is set. It builds a drag force opposing the A(2)
        /// forward vector and a vertical force along A(1), both scaled by the speed value squared;
        /// the 1.2 factor equals AirDensity. The vertical coefficient also scales with
        /// forwardVelocity, which is held at 0 when moving backward, so reversing gives no vertical
        /// force.
        /// </summary>
        private void ApplyAerodynamics() {
            float speed = (float)MathUtil.e(base.ForwardSpeed());
            float speedSquared = speed * speed;
            AchievementsAndAds.Orientation rotation = this.Body().BcH.C();
            DoubleMatrix3 matrix = DoubleMatrix3.a(rotation);
            DoubleVector3 up = matrix.A(1);
            DoubleVector3 forward = matrix.A(2);
            float forwardVelocity = (float)DoubleVector3.a(this.SpeedVector(), forward);
            bool movingBackward = 0f > forwardVelocity;
            if (movingBackward) {
                forwardVelocity = 0f;
            }
            float verticalCoefficient = (float)(0.5f * this.Config.TireModel.BDh * this.Config.TireModel.BDF * this.Config.TireModel.BDG * (this.Config.TireModel.BDe * 0.017453292519444445) * 1.2000000476837158 * (double)forwardVelocity);
            float dragCoefficient = 0.5f * this.Config.TireModel.BDh * this.Config.TireModel.BDF * this.Config.TireModel.BDf * this.Config.TireModel.BDe * 1.2f;
            float verticalForce = verticalCoefficient * speedSquared;
            float dragForce = dragCoefficient * speedSquared;
            // Each point is the cached position plus the orientation matrix applied to TireModel's
            // BDg or BDH.
            DoubleVector3 frontPoint = base.Position() + matrix * this.Config.TireModel.BDg;
            DoubleVector3 rearPoint = base.Position() + matrix * this.Config.TireModel.BDH;
            DoubleVector3 force = forward * -1.0 * (double)dragForce + up * (double)verticalForce;
            if (this.DebugLog) {
                Logger.B(string.Format("force X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits(force.aOo), BitConverter.DoubleToInt64Bits(force.aOP), BitConverter.DoubleToInt64Bits(force.aOp)), null);
                Logger.B(string.Format("worldPosFront X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits(frontPoint.aOo), BitConverter.DoubleToInt64Bits(frontPoint.aOP), BitConverter.DoubleToInt64Bits(frontPoint.aOp)), null);
                Logger.B(string.Format("worldPosRear X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits(rearPoint.aOo), BitConverter.DoubleToInt64Bits(rearPoint.aOP), BitConverter.DoubleToInt64Bits(rearPoint.aOp)), null);
            }
        }

        /// <summary>
        /// The coefficient is 0.4 + 0.4·DragScale, plus 20·ExtraDrag, times 0.8 when slowed, then
        /// times 0.93 and the random variation. For example, DragScale 1 and ExtraDrag 0.1, not
        /// slowed and without random, give (0.8 + 2)·0.93 = 2.604. A NextDouble of 0.75 gives a
        /// variation of 1 + 0.25·0.02 = 1.005.
        /// </summary>
        private void ApplyDrag(float deltaTime) {
            float variation = 1f;
            if (this.random != null) {
                variation = 1f + ((float)this.random.NextDouble() - 0.5f) * 2f * 0.01f;
            }
            DoubleVector3 velocity = Body().D();
            DoubleVector3 dragVec = velocity;
            // The value dragVec.B() returns is squared, and dragVec is then scaled by its
            // negative.
            float speedSquared = (float)dragVec.B();
            speedSquared *= speedSquared;
            float baseDrag = 0.4f + (0.4f * this.DragScale);
            float extraDrag = (0.4f * ExtraDrag) * 50f;
            float totalDrag = baseDrag + extraDrag;
            if (IsSlowed) {
                totalDrag *= 0.8f;
            }
            float constantDragCoeff = totalDrag * 0.93f * variation;
            dragVec *= -speedSquared;
            if (this.DebugLog) {
                Logger.B(string.Format("dragVec*drag X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((dragVec * constantDragCoeff).aOo), BitConverter.DoubleToInt64Bits((dragVec * constantDragCoeff).aOP), BitConverter.DoubleToInt64Bits((dragVec * constantDragCoeff).aOp)), null);
            }
        }

        /// <summary>
        /// Acts only when both tyres of the pair touch the ground. The force is the stiffness times
        /// the difference of the wheels' A() values. Stiffness 5000 with a difference of 0.02 gives
        /// 100, positive when the left value is larger.
        /// </summary>
        private void ApplyAntiRoll(float deltaTime, J.WheelSim left, J.WheelSim right, float stiffness) {
            TyreModelBase leftTyre = left.Bdf;
            TyreModelBase rightTyre = right.Bdf;
            if (!leftTyre.HasContact || !rightTyre.HasContact) {
                return;
            }
            float travelDifference = left.A() - right.A();
            float force = stiffness * travelDifference;
            DoubleVector3 upVec = DoubleVector3.aOU;
            if (this.DebugLog) {
                Logger.B(string.Format("(upVec*-force) X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((upVec * -force).aOo), BitConverter.DoubleToInt64Bits((upVec * -force).aOP), BitConverter.DoubleToInt64Bits((upVec * -force).aOp)), null);
                Logger.B(string.Format("(upVec*force) X={0,16:X} Y={1,16:X} Z={2,16:X}", BitConverter.DoubleToInt64Bits((upVec * force).aOo), BitConverter.DoubleToInt64Bits((upVec * force).aOP), BitConverter.DoubleToInt64Bits((upVec * force).aOp)), null);
            }
        }

        /// <summary>
        /// Each step starts with IsActive false and no steering. Any lock change is applied through
        /// SetEnabled first, so the branch below sees the new state.
        /// </summary>
        private void ProcessInput(float deltaTime) {
            this.IsActive = false;
            this.steerInput = 0f;
            float speed = (float)MathUtil.e(base.ForwardSpeed());
            bool lockRequested = this.LockRequested;
            bool lockChanged = lockRequested != base.IsEnabled();
            if (lockChanged) {
                this.SetEnabled(lockRequested);
            }
            bool unlocked = !base.IsEnabled();
            if (unlocked) {
                J.Gearbox gearbox = this.Gearbox;
                // While unlocked, gearbox BDw is set once Engine.BDM reaches 1 with AutoNeutral
                // on. When BDw is set but Engine.A() is false, BDM is set to 1.
                bool autoEngage = this.Engine.BDM >= 1f && this.AutoNeutral;
                if (autoEngage) {
                    gearbox.BDw = true;
                }
                bool needsStart = gearbox.BDw && !this.Engine.A();
                if (needsStart) {
                    this.Engine.BDM = 1f;
                }
                this.steerInput = this.EngineInput;
                bool steering = this.steerInput > 0f;
                if (steering) {
                    this.IsActive = true;
                }
                // The handbrake engages only at an input of exactly 1.
                this.handbrakeEngaged = (this.HandbrakeInput == 1f);
                float forward = this.ForwardInput;
                float reverse = this.ReverseInput;
                bool pedalPressed = forward > 0f || reverse > 0f;
                if (pedalPressed) {
                    // Direction changes only below StopThreshold. Going forward, any reverse pedal
                    // selects gear -1; if Engine.A() is true it also calls Engine.a() and sets BDM
                    // to 1. Going backward, any forward pedal selects gear 1. Above the threshold
                    // the pedals only throttle and brake.
                    bool nearlyStopped = speed < StopThreshold;
                    if (nearlyStopped) {
                        bool goingForward = !this.isReversing;
                        if (goingForward) {
                            bool reverseRequested = reverse != 0f;
                            if (reverseRequested) {
                                this.isReversing = true;
                                gearbox.BDW = -1;
                                bool engineState = this.Engine.A();
                                if (engineState) {
                                    this.Engine.a();
                                    this.Engine.BDM = 1f;
                                }
                            }
                        } else {
                            bool forwardRequested = forward != 0f;
                            if (forwardRequested) {
                                this.isReversing = false;
                                gearbox.BDW = 1;
                            }
                        }
                    }
                    this.IsActive = true;
                }
                // In reverse the pedals swap, so ReverseInput throttles and ForwardInput brakes.
                bool notReversing = !this.isReversing;
                if (notReversing) {
                    this.throttleInput = forward;
                    this.brakeInput = reverse;
                } else {
                    this.brakeInput = forward;
                    this.throttleInput = reverse;
                }
                // With no throttle below AutoBrakeSpeed (3.5) the brake is forced to full, and
                // below 2 this meets the wheel-lock condition in UpdateTyres.
                bool autoBrake = this.throttleInput == 0f && speed < AutoBrakeSpeed;
                if (autoBrake) {
                    this.brakeInput = 1f;
                }
                // Partial throttle is remapped onto the upper half, so 0.4 becomes 0.7, while 0
                // and 1 stay as they are.
                bool partialThrottle = this.throttleInput > 0f && this.throttleInput < 1f;
                if (partialThrottle) {
                    this.throttleInput = 0.5f + this.throttleInput / 2f;
                }
            } else {
                // In the locked state the gear is neutral, BDw is cleared, BDM is 0 and the brake
                // is full, while ForwardInput still passes through as throttle.
                this.Gearbox.BDw = false;
                this.Gearbox.BDW = 0;
                this.Engine.BDM = 0f;
                this.throttleInput = this.ForwardInput;
                this.brakeInput = 1f;
            }
            // The brake level rises by 2 per second while any brake input is present; for example,
            // 25 steps of 0.02 s add 1.0. It is then passed through MathUtil.F with 1.0. Releasing
            // the brake drops it to 0 at once.
            bool braking = this.brakeInput > 0f;
            if (braking) {
                this.brakeLevel += 2f * deltaTime;
                this.brakeLevel = (float)MathUtil.F(1.0, (double)this.brakeLevel);
                this.IsActive = true;
            } else {
                this.brakeLevel = 0f;
            }
        }

        /// <summary>
        /// Engine.BDo follows the throttle on every step, including when it is 0.
        /// </summary>
        private void UpdateThrottle(float deltaTime) {
            bool accelerating = this.throttleInput != 0f;
            if (accelerating) {
                this.lastThrottle = this.throttleInput;
                this.Engine.BDo = this.lastThrottle;
            } else {
                this.Engine.BDo = 0f;
            }
        }

        /// <summary>
        /// EffectiveSpeed is baseSpeed plus a bonus: 2.5 when slowed, otherwise gripSum/150 for
        /// every km/h above 50. For example, gripSum 3 at 100 km/h gives 3/150·50 = 1, so
        /// EffectiveSpeed is 2 with the default baseSpeed of 1. At 50 km/h or less the bonus is 0.
        /// </summary>
        private void UpdateEffectiveSpeed() {
            this.EffectiveSpeed = this.baseSpeed;
            float kmh = base.Speed();
            kmh -= 50f;
            if (LogSpeed) {
                Logger.B(string.Format("kmh={0:X} ForwardSpeedKmh={1:X} GetForwardSpeed={2:X}", BitConverter.DoubleToInt64Bits((double)kmh), BitConverter.DoubleToInt64Bits((double)base.Speed()), BitConverter.DoubleToInt64Bits((double)base.ForwardSpeed())), null);
            }
            float bonus = 0f;
            if (this.IsSlowed) {
                bonus = 2.5f;
            } else {
                if (kmh > 0f) {
                    bonus = this.gripSum / 150f * kmh;
                }
            }
            this.EffectiveSpeed = this.baseSpeed + bonus;
        }

        /// <summary>
        /// The limit 40·4.2 = 168 is divided by the forward speed squared, after that square has
        /// gone through MathUtil.e with 201.6. The quotient is sent through MathUtil.L and
        /// multiplied by MathUtil.e of EffectiveSpeed/3 and 1.8. That result goes through
        /// MathUtil.F with 0.5236 and is scaled by 57.29578. With the handbrake on, the fixed
        /// 0.5235988 is used before scaling, and the result times steerInput is the target.
        /// </summary>
        private void UpdateSteering(float deltaTime) {
            if (this.Config == null) {
                return;
            }
            float speedKmh = base.Speed();
            float steerFactor = 4.2f;
            float gripFactor = 40f;
            float limit = gripFactor * steerFactor;
            float forwardSpeed = base.ForwardSpeed();
            float speedSquared = forwardSpeed * forwardSpeed;
            speedSquared = (float)MathUtil.e((double)speedSquared, (double)(limit * 1.2f));
            float val = (float)MathUtil.e((double)(this.EffectiveSpeed / 3f), 1.7999999523162842);
            float maxAngle = (float)MathUtil.L((double)(limit / speedSquared)) * val;
            maxAngle = (float)MathUtil.F((double)maxAngle, 0.5235987755833333);
            if (this.handbrakeEngaged) {
                maxAngle = 0.5235988f;
            }
            maxAngle *= 57.29578f;
            float targetAngle = maxAngle * this.steerInput;
            // SteeringAngle moves toward the target by GetSlipLimit(km/h) per second, so a value
            // of 180 at dt 0.02 moves it 3.6 per step. It is then combined with the target through
            // MathUtil.e when moving down or MathUtil.F when moving up.
            float steerStep = this.Config.GetSlipLimit(speedKmh);
            steerStep *= deltaTime;
            float difference = targetAngle - this.SteeringAngle;
            if (difference < 0f) {
                this.SteeringAngle -= steerStep;
                this.SteeringAngle = (float)MathUtil.e((double)targetAngle, (double)this.SteeringAngle);
            } else {
                this.SteeringAngle += steerStep;
                this.SteeringAngle = (float)MathUtil.F((double)targetAngle, (double)this.SteeringAngle);
            }
        }

        /// <summary>
        /// Null wheels are skipped in the update, but anti-roll indexes slots 0 to 3 directly, so
        /// those wheels must exist whenever a stiffness is nonzero. The pairs are 0/1 at the front
        /// and 2/3 at the rear.
        /// </summary>
        private void UpdateWheels(float deltaTime) {
            foreach (J.WheelSim current in this.Wheels.Where(IsNotNull)) {
                current.Update(deltaTime);
            }
            if (this.Config == null) {
                return;
            }
            if (this.Config.AntiRollStiffnessFront != 0f) {
                this.ApplyAntiRoll(deltaTime, this.Wheels[0], this.Wheels[1], this.Config.AntiRollStiffnessFront);
            }
            if (this.Config.AntiRollStiffnessRear != 0f) {
                this.ApplyAntiRoll(deltaTime, this.Wheels[2], this.Wheels[3], this.Config.AntiRollStiffnessRear);
            }
        }

        /// <summary>
        /// The foreach casts every non-null contact to BrushTyreModel, so any other TyreModelBase
        /// subtype throws InvalidCastException. index counts only the tyres yielded, so a null slot
        /// would shift which tyres count as rear.
        /// </summary>
        private void UpdateTyres(float deltaTime) {
            int index = 0;
            foreach (BrushTyreModel tyre in
                from c in (this.Contacts)
                where IsNotNull(c)
                select c) {
                // Tyres whose BDZ is not a Differential get no forces or braking here, but they
                // still advance index.
                if (tyre.BDZ is J.Differential) {
                    J.Differential differential = (J.Differential)tyre.BDZ;
                    bool fullBrake = false;
                    if (differential.BDi && this.handbrakeEngaged) {
                        fullBrake = true;
                    }
                    // Tyres at index 0 and 1 use Shafts[0] and the rest use Shafts[1], matching
                    // the front and rear pairing in SetupTyres.
                    bool isRear = index >= 2;
                    J.Ju brake = null;
                    if (isRear) {
                        brake = this.Shafts[1];
                    } else {
                        brake = this.Shafts[0];
                    }
                    // Both tyre multipliers follow EffectiveSpeed, so at 2 they are 2.2 and 4.
                    tyre.SlipCurveMultiplier = this.EffectiveSpeed * 1.1f;
                    tyre.MaxForceMultiplier = this.EffectiveSpeed * 2f;
                    DoubleVector3 secondForce;
                    DoubleVector3 firstForce;
                    bool hasForces = tyre.ComputeForces(deltaTime, out firstForce, out secondForce);
                    if (hasForces) {
                        tyre.ApplyPatchMotion(firstForce, secondForce);
                    }
                    float brakeTorque = this.ComputeBrakeTorque(deltaTime, tyre, brake, fullBrake);
                    // Below 2 m/s in either direction with a full brake request the wheel is locked outright
                    // instead of torque-braked, which stops creep at standstill.
                    if (brake != null && Math.Abs(base.ForwardSpeed()) < 2f && (double)this.brakeInput == 1.0) {
                        tyre.BdA = 0f;
                        tyre.WheelAngularVelocity = 0f;
                    } else {
                        // Outside the lock case, the brake torque adds to the BdA already on the
                        // tyre this step.
                        var currentTorque = tyre.BdA;
                        tyre.BdA = currentTorque + brakeTorque;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Unlike UpdateTyres, this has no null filter, so all contact slots must be set.
        /// </summary>
        private void IntegrateWheels(float deltaTime) {
            TyreModelBase[] tyres = this.Contacts;
            for (int i = 0; i < tyres.Length; i++) {
                TyreModelBase tyre = tyres[i];
                tyre.IntegrateWheel(deltaTime);
            }
        }

        private void StepInternal(float deltaTime) { }

        private static bool IsNotNull(TyreModelBase tyre) { return !(null == tyre); }

        private static bool IsNotNull(J.WheelSim wheel) { return !(null == wheel); }
    }
}
