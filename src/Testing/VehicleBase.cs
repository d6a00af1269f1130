/*
 * Keeps the shared state of a four-contact vehicle that moves through a collider body and a clock
 * context. Update caches the body's position and orientation, copies engine, gearbox and tyre
 * readings into a snapshot built on demand, then clears the contact totals that AccumulateContacts
 * gathers between updates. The speed queries combine the body's current Body().D() with the
 * orientation cached at the last Update. Reset and PlaceOnGround return the parts to rest, and
 * StepPhysics, Reset, Update, SetEnabled and SnapshotState are the hooks a subclass overrides.
 */
using System;
using System.Collections.Generic;
using Client;
using Pipes;
using AchievementsAndAds;

namespace Testing {
    public class VehicleBase {
        protected const float AirDensity = 1.2f;
        protected const int AxleCount = 2;
        private const int WheelCount = 4;
        protected const int ContactCount = 4;
        public bool LogSpeed;
        public bool IsPlaced;
        public bool IsFrozen;
        public bool IsActivated;
        public bool IsCollisionDisabled;
        public bool IsBodyUnset;
        public bool InputDisabled;
        public bool DebugLog;
        public bool IsSlowed;
        public float ExtraDrag;
        public float SteeringAngle;
        public float TorqueBias;
        public VehicleConfig Config;
        protected float AccumulatedLoad;
        protected float EffectiveSpeed;
        protected J.Engine Engine;
        protected J.Gearbox Gearbox;
        private float collisionTimer;
        private int collisionIndex;
        /// <summary>
        /// Seconds since any contact last touched ground; TimeNotFullyGrounded counts seconds since
        /// all four last touched. UpdateGroundContact and Reset set each back to 0.
        /// </summary>
        protected float TimeWithoutContact;
        protected float TimeNotFullyGrounded;
        protected MultiplyWithCarryRandom random;
        /// <summary>
        /// Stays null until EnsureSnapshot runs, and until then SnapshotState records nothing.
        /// </summary>
        protected VehicleSnapshot Snapshot;
        private DoubleVector3 position;
        private DoubleMatrix3 orientation;
        private J.TrackCollider body;
        private J.IClock context;
        public float DragScale = 1f;
        /// <summary>
        /// The slot counts match WheelCount, ContactCount and AxleCount, and the loops here use the
        /// literals 4 and 2, so these arrays must keep these sizes.
        /// </summary>
        public J.WheelSim[] Wheels = new J.WheelSim[4];
        public TyreModelBase[] Contacts = new TyreModelBase[4];
        protected J.Differential[] Differentials = new J.Differential[2];
        protected J.Ju[] Shafts = new J.Ju[2];
        /// <summary>
        /// Running total from AccumulateContacts; Update sets it to 0 only after SnapshotState has
        /// copied it, and Reset also clears it.
        /// </summary>
        private float contactForce = 1f;
        /// <summary>
        /// Starting value for EffectiveSpeed in VehicleController.UpdateEffectiveSpeed.
        /// </summary>
        protected float baseSpeed = 1f;
        /// <summary>
        /// VehicleController treats true as the locked state, in which ProcessInput holds the
        /// gearbox in neutral with full brake.
        /// </summary>
        protected bool isEnabled = true;
        private int updateLevel = 1;
        private TyreModelBase.ContactSample[,] sampleHistory = new TyreModelBase.ContactSample[4, 2];
        private TyreModelBase.ContactSample[] samples = new TyreModelBase.ContactSample[4];

        public VehicleBase(J.IClock clock) {
            this.SetContext(clock);
        }

        public DoubleVector3 Position() {
            return position;
        }

        private void SetPosition(DoubleVector3 value) {
            position = value;
        }

        public DoubleMatrix3 Orientation() {
            return orientation;
        }

        private void SetOrientation(DoubleMatrix3 value) {
            orientation = value;
        }

        /// <summary>
        /// Scales ForwardSpeed by 3600/1000 = 3.6, so 10 gives 36; the sign follows ForwardSpeed.
        /// </summary>
        public float Speed() {
            float kmh = this.ForwardSpeed() * 60f * 60f / 1000f;
            return kmh;
        }

        public int GearIndex() {
            return Gearbox.BDW;
        }

        /// <summary>
        /// The first call creates the snapshot, and only after that does Update begin recording
        /// into it.
        /// </summary>
        public VehicleSnapshot Snapshot2() {
            return this.EnsureSnapshot();
        }

        public bool InputEnabled() {
            return !InputDisabled;
        }

        public void SetInputEnabled(bool enabled) {
            InputDisabled = !enabled;
        }

        public bool IsEnabled() {
            return isEnabled;
        }

        public void Enable(bool enabled) {
            this.SetEnabled(enabled);
        }

        public J.TrackCollider Body() {
            return body;
        }

        protected void SetBody(J.TrackCollider value) {
            body = value;
        }

        public J.IClock Context() {
            return context;
        }

        protected void SetContext(J.IClock value) {
            context = value;
        }

        public float EngineRpm() {
            return Engine.BDO;
        }

        /// <summary>
        /// Casts a vertical ray through location: the aOP component is set to 5000 for the start
        /// and -5000 for the end, and the other two components keep location's values.
        /// </summary>
        public void PlaceOnGround(DoubleVector3 location, DoubleMatrix3 rotation, DoubleVector3 offset) {
            DoubleVector3 rayStart = location;
            rayStart.aOP = 5000d;
            DoubleVector3 rayEnd = rayStart;
            rayEnd.aOP = -rayEnd.aOP;
            J.RaycastHit2 hit;
            // IsOtherBody is passed as the filter, and it returns false only for this vehicle's
            // own Body().
            bool found = this.Context().A(out hit, rayStart, rayEnd, uint.MaxValue, new J.IClock.JO(this.IsOtherBody), true);
            // On a miss nothing is reset and IsPlaced keeps its previous value.
            if (!found) {
                Logger.Error("Could not find somewhere to place vehicle on ground", (UnityEngine.Object)null);
                return;
            }
            Reset();
            // The target is the hit's Bcr plus the caller's offset, one unit on the second axis
            // and Config.Offset, so Config must be set. Reset runs first, so placement starts from
            // zeroed motion.
            offset += new DoubleVector3(0d, 1d, 0d) + Config.Offset;
            this.Body().BcH.a(hit.Bcr + offset, AchievementsAndAds.Orientation.A(rotation));
            IsPlaced = true;
        }

        /// <summary>
        /// Every Contacts slot must be set. With dt 0.02 and one tyre touching, TimeWithoutContact
        /// goes to 0 and TimeNotFullyGrounded grows by 0.02; with no tyre touching, both grow by
        /// 0.02.
        /// </summary>
        protected void UpdateGroundContact(float deltaTime) {
            bool anyContact = false;
            bool allContact = true;
            for (int i = 0; i < 4; i++) {
                anyContact |= Contacts[i].HasContact;
                allContact &= Contacts[i].HasContact;
            }
            if (anyContact) {
                TimeWithoutContact = 0f;
            } else {
                TimeWithoutContact += deltaTime;
            }
            if (allContact) {
                TimeNotFullyGrounded = 0f;
            } else {
                TimeNotFullyGrounded += deltaTime;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public float ForwardSpeed() {
            DoubleMatrix3 rotation = this.Orientation();
            float speed = (float)DoubleVector3.a(this.Body().D(), rotation.A(2));
            if (LogSpeed) {
                Logger.B(string.Format("speed={0:X}", BitConverter.DoubleToInt64Bits((double)speed)), (UnityEngine.Object)null);
            }
            return speed;
        }

        /// <summary>
        /// Builds the snapshot on the first call only, and that call needs Engine set. The lists
        /// get one false and one 0 per contact slot, so SnapshotState can assign by index without
        /// growing them.
        /// </summary>
        protected VehicleSnapshot EnsureSnapshot() {
            if (Snapshot == null) {
                Snapshot = new VehicleSnapshot();
                Snapshot.MaxRpm = Engine.BDm.BDs;
                Snapshot.RedlineRpm = Engine.BDm.BDT;
                Snapshot.WheelGrounded.Clear();
                Snapshot.SurfaceIds.Clear();
                for (int i = 0; i < Contacts.Length; i++) {
                    Snapshot.WheelGrounded.Add(false);
                    Snapshot.SurfaceIds.Add(0);
                }
            }
            return Snapshot;
        }

        public DoubleVector3 Velocity() {
            return this.Body().D();
        }

        public DoubleVector3 SpeedVector() {
            DoubleVector3 direction = this.Velocity();
            direction.B();
            return direction;
        }

        /// <summary>
        /// The check is inclusive, so exactly `seconds` without contact returns true.
        /// </summary>
        public bool IsContactTimeAbove(float seconds) {
            return TimeWithoutContact >= seconds;
        }

        /// <summary>
        /// For each point it adds the C() value of the point mapped through Body().a, and the load
        /// at the same index, so loads needs at least points.Count entries. The totals build up
        /// across calls until the next Update or Reset.
        /// </summary>
        public void AccumulateContacts(J.TrackCollider collider, List<DoubleVector3> points, List<DoubleVector3> normals, List<float> loads) {
            float force = 0f;
            float load = 0f;
            for (int i = 0; i < points.Count; i++) {
                DoubleVector3 localPoint = this.Body().a(points[i]);
                force += (float)localPoint.C();
                load += loads[i];
            }
            contactForce += force;
            AccumulatedLoad += load;
        }

        public virtual void StepPhysics(float deltaTime) {
        }

        /// <summary>
        /// Used as the raycast filter in PlaceOnGround; the comparison is by reference.
        /// </summary>
        public bool IsOtherBody(J.TrackCollider collider, DoubleVector3 point, double distance) {
            if ((object)collider == (object)this.Body()) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parts are null-checked, so Reset works before components exist, but Body() is used
        /// unchecked and must be set. VehicleController.Reset clears its own input state before it
        /// calls this.
        /// </summary>
        public virtual void Reset() {
            SteeringAngle = 0f;
            contactForce = 0f;
            AccumulatedLoad = 0f;
            TimeWithoutContact = 0f;
            TimeNotFullyGrounded = 0f;
            DragScale = 1f;
            ExtraDrag = 0f;
            for (int i = 0; i < 4; i++) {
                if (Contacts[i] != null) {
                    Contacts[i].Reset();
                }
                if (Wheels[i] != null) {
                    Wheels[i].Reset();
                }
            }
            for (int i = 0; i < 2; i++) {
                if (Differentials[i] != null) {
                    Differentials[i].Reset();
                }
            }
            if (Engine != null) {
                Engine.Reset();
            }
            if (Gearbox != null) {
                Gearbox.Reset();
            }
            this.Body().c(DoubleVector3.aOu);
            this.Body().B(DoubleVector3.aOu);
            collisionTimer = 0f;
            collisionIndex = 0;
            IsSlowed = false;
        }

        /// <summary>
        /// A seed of 0 leaves random as it was, which may be null; VehicleController.ApplyDrag adds
        /// its variation only when random is set.
        /// </summary>
        public void SetLodLevel(int seed) {
            if (seed != 0) {
                random = new MultiplyWithCarryRandom(seed);
            }
        }

        public virtual void SetEnabled(bool enabled) {
            isEnabled = enabled;
        }

        /// <summary>
        /// The order matters. The pose is cached first so the snapshot and later speed reads see
        /// this step's orientation, and the contact totals are cleared only after SnapshotState has
        /// copied them.
        /// </summary>
        public virtual void Update(float timeStep) {
            this.SetPosition(this.Body().BcH.b());
            this.SetOrientation(DoubleMatrix3.a(this.Body().BcH.C()));
            this.SnapshotState(timeStep);
            contactForce = 0f;
            AccumulatedLoad = 0f;
            collisionTimer = 0f;
            collisionIndex = -1;
        }

        /// <summary>
        /// Returns false until EnsureSnapshot has created the snapshot. SurfaceIds keeps its
        /// previous entry for a tyre without contact or without a Wheel.BcQ. TotalWheelLoad draws
        /// only on sliding tyres, folded through MathUtil.e with their GetContactDepth, and it is 0
        /// when no tyre slides.
        /// </summary>
        protected virtual bool SnapshotState(float deltaTime) {
            if (Snapshot == null) {
                return false;
            }
            if (Engine != null) {
                Snapshot.ThrottleOutput = Engine.BDo;
                Snapshot.BrakeTorque = Engine.BDo;
            }
            if (Gearbox != null) {
                Snapshot.GearNumber = Gearbox.BDW;
            }
            float maxLoad = 0f;
            for (int i = 0; i < 4; i++) {
                TyreModelBase tyre = Contacts[i];
                if (tyre != null) {
                    Snapshot.WheelGrounded[i] = tyre.HasContact;
                    if (tyre.HasContact && tyre.Wheel.BcQ != null) {
                        Snapshot.SurfaceIds[i] = tyre.Wheel.BcQ.Bce;
                    }
                    if (tyre.IsSliding()) {
                        maxLoad = (float)MathUtil.e((double)maxLoad, MathUtil.e((double)tyre.GetContactDepth()));
                    }
                }
            }
            Snapshot.TotalWheelLoad = maxLoad;
            Snapshot.ContactForce = contactForce;
            Snapshot.ForwardPower = AccumulatedLoad;
            Snapshot.Velocity = this.Velocity();
            return true;
        }
    }
}
