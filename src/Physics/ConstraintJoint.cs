/*
 * Joins two rigid bodies by keeping up to four points on BodyA and BodyB within per-point distance
 * limits. Point 3 is the anchor itself, and points 0–2 combine the anchor with a vector taken from
 * RotationA or RotationB for that axis. UpdateFrames runs once per clock step, from whichever of
 * Iterate or SolveVelocity is called first, and caches world points, angular factors,
 * effective-mass terms and current errors in the private arrays. Iterate uses these caches to call
 * AddImpulseAt where a predicted error exceeds MinDistances. SolveVelocity pulls masked axes
 * toward a fixed tolerance through force and torque. SolvePosition, used while IsDisabled is set,
 * instead makes BodyB follow BodyA rigidly.
 */
using System;
using AchievementsAndAds;
using Controls;
using J;

namespace Physics
{
    public class ConstraintJoint
    {
        /// <summary>
        /// Per-point tolerance. Entries 0–2 come from the minDistances argument, entry 3 is 0.01,
        /// and every entry is raised to at least 0.01; a value of Double.MaxValue makes Iterate
        /// skip that point.
        /// </summary>
        public double[] MinDistances = new double[4];

        /// <summary>
        /// Squares of MinDistances, so Iterate can compare squared lengths and take a square root
        /// only once a point is over its limit.
        /// </summary>
        public double[] MinDistancesSq = new double[4];

        public RigidBody BodyA;

        public bool ApplyDamping;

        public DoubleVector3 AnchorA;

        public Matrix3 RotationA;

        public RigidBody BodyB;

        public bool IsDisabled;

        /// <summary>
        /// Gate and cap for SolveVelocity on axes 0–2: a zero component skips the axis, and any
        /// other value bounds the impulse scale. Ragdoll passes the link's anchor here.
        /// </summary>
        public DoubleVector3 AxisMask;

        public Matrix3 RotationB;

        public DoubleVector3 AnchorB;

        /// <summary>
        /// When false, only BodyB is corrected, and BodyA's effective-mass term is neither added
        /// nor refreshed.
        /// </summary>
        public bool ApplyToBodyA;

        private Matrix3 skewA = Matrix3.c();

        private Matrix3 skewB = Matrix3.c();

        /// <summary>
        /// Per-point matrices derived from the angular factor and skew matrix; UpdateFrames
        /// allocates them on its first call.
        /// </summary>
        private Matrix3[] effectiveMassA = new Matrix3[4];

        private Matrix3[] effectiveMassB = new Matrix3[4];

        private Matrix3[] angularFactorA = new Matrix3[4];

        private Matrix3[] angularFactorB = new Matrix3[4];

        private DoubleVector3[] localAxesA = new DoubleVector3[4];

        private DoubleVector3[] localAxesB = new DoubleVector3[4];

        private DoubleVector3[] worldAxesA = new DoubleVector3[4];

        private DoubleVector3[] worldAxesB = new DoubleVector3[4];

        /// <summary>
        /// Per-point offset from the A point to the B point, including body separation, taken at
        /// the start of the step; the solvers add predicted motion to it.
        /// </summary>
        private DoubleVector3[] axisErrors = new DoubleVector3[4];

        private DoubleVector3 axisA;

        private DoubleVector3 axisB;

        private Matrix3 skewATransformed = Matrix3.c();

        private Matrix3 skewBTransformed = Matrix3.c();

        /// <summary>
        /// Clock step of the last UpdateFrames call; -1 forces a refresh on the first solve.
        /// </summary>
        private int lastStep = -1;

        private Matrix3 tempRotation = new Matrix3();

        private Matrix3 relativeRotation = new Matrix3();

        private DoubleVector3 separation;

        /// <summary>
        /// Example: minDistances (0.0, 0.05, 0.2) gives MinDistances {0.01, 0.05, 0.2, 0.01} and
        /// MinDistancesSq {0.0001, 0.0025, 0.04, 0.0001}.
        /// </summary>
        public ConstraintJoint(RigidBody bodyA, RigidBody bodyB, DoubleVector3 anchorA, DoubleVector3 anchorB, Matrix3 rotationA, Matrix3 rotationB, DoubleVector3 minDistances, DoubleVector3 axisMask, bool applyToBodyA)
        {
            this.BodyA = bodyA;
            this.BodyB = bodyB;

            for (int i = 0; i < 3; i++)
            {
                this.MinDistances[i] = minDistances.A(i);
            }
            this.MinDistances[3] = 0.01;
            
            double minimum = 0.01;
            this.IsDisabled = false;

            this.lastStep = -1;

            this.AnchorA = anchorA;
            this.AnchorB = anchorB;
            this.RotationA = rotationA;
            this.RotationB = rotationB;

            for (int j = 0; j < 4; j++)
            {
                if (j != 3)
                {
                    if (this.MinDistances[j] < minimum)
                    {
                        this.MinDistances[j] = minimum;
                    }
                }
                else
                {
                    this.MinDistances[j] = minimum;
                }

                MinDistancesSq[j] = MinDistances[j] * MinDistances[j];
            }

            this.AxisMask = axisMask;
            this.ApplyToBodyA = applyToBodyA;
        }

        /// <summary>
        /// Anchors and rotations get default values here; Ragdoll.CreateJointLink overwrites them
        /// right after construction.
        /// </summary>
        public ConstraintJoint(RigidBody bodyA, RigidBody bodyB, DoubleVector3 minDistances, DoubleVector3 axisMask, bool applyToBodyA)
        {
            this.BodyA = bodyA;
            this.BodyB = bodyB;
            
            double minimum = 0.01;

            this.lastStep = -1;
            this.IsDisabled = false;

            this.AnchorA = DoubleVector3.aOu;
            this.AnchorB = DoubleVector3.aOu;

            this.RotationA = Matrix3.C();
            this.RotationB = Matrix3.C();

            for (int i = 0; i < 4; i++)
            {
                if (i < 3)
                {
                    this.MinDistances[i] = minDistances.A(i);
                    if (this.MinDistances[i] < minimum)
                    {
                        this.MinDistances[i] = minimum;
                    }
                }
                else
                {
                    this.MinDistances[i] = minimum;
                }
                this.MinDistancesSq[i] = this.MinDistances[i] * this.MinDistances[i];
            }

            this.AxisMask = axisMask;
            this.ApplyToBodyA = applyToBodyA;
        }

        /// <summary>
        /// For subclasses. The arrays start at zero, so every limit becomes 0.01, and the bodies
        /// stay null until they are assigned.
        /// </summary>
        protected ConstraintJoint()
        {
            double minimum = 0.01;
            
            this.IsDisabled = false;

            this.lastStep = -1;

            this.AnchorA = DoubleVector3.aOu;
            this.AnchorB = DoubleVector3.aOu;

            this.RotationA = Matrix3.C();
            this.RotationB = Matrix3.C();

            this.AxisMask = DoubleVector3.aOu;
            this.ApplyToBodyA = true;

            for (int i = 0; i < 4; i++)
            {
                if (i != 3)
                {
                    if (this.MinDistances[i] < minimum)
                    {
                        this.MinDistances[i] = minimum;
                    }
                }
                else
                {
                    this.MinDistances[i] = minimum;
                }
                this.MinDistancesSq[i] = this.MinDistances[i] * this.MinDistances[i];
            }
        }

        /// <summary>
        /// Makes BodyB follow BodyA rigidly instead of solving a constraint. It derives
        /// BodyB.Orientation from BodyA's through RotationA and RotationB, then sets BodyB.Position
        /// from BodyA.Position and the two rotated anchors so that the anchors meet. The position
        /// must be written before childOffset is read, because the velocity of BodyA's point at
        /// BodyB is built from that offset and scaled by BodyB.Mass for SetMomentum.
        /// </summary>
        public virtual void SolvePosition()
        {
            Matrix3.a(ref RotationB, ref tempRotation);
            Matrix3.a(ref RotationA, ref tempRotation, ref relativeRotation);
            Matrix3.a(ref BodyA.Orientation, ref relativeRotation, ref BodyB.Orientation);

            DoubleVector3 worldAnchorA;
            Matrix3.A(ref BodyA.Orientation, ref AnchorA, out worldAnchorA);
            DoubleVector3 worldAnchorB;
            Matrix3.A(ref BodyB.Orientation, ref AnchorB, out worldAnchorB);

            DoubleVector3.B(ref worldAnchorA, ref worldAnchorB, out worldAnchorA);
            DoubleVector3.a(ref BodyA.Position, ref worldAnchorA, out BodyB.Position);
            
            DoubleVector3 angularVelocityA;
            Matrix3.A(ref BodyA.WorldInverseInertia, ref BodyA.AngularMomentum, out angularVelocityA);
            DoubleVector3 childOffset;
            DoubleVector3.B(ref BodyB.Position, ref BodyA.Position, out childOffset);
            DoubleVector3 tangentialVelocity;
            DoubleVector3.A(ref angularVelocityA, ref childOffset, out tangentialVelocity);
            DoubleVector3 linearVelocity;
            DoubleVector3.A(ref BodyA.Momentum, BodyA.InverseMass, out linearVelocity);
            DoubleVector3.a(ref linearVelocity, ref tangentialVelocity, out linearVelocity);
            DoubleVector3.A(ref linearVelocity, BodyB.Mass, out linearVelocity);
            BodyB.SetMomentum(linearVelocity);

            // BodyB's angular momentum is rebuilt from BodyA's angular velocity through BodyB's
            // orientation, Inertia and InverseRotation, so both bodies turn together.
            Matrix3.a(ref BodyB.Orientation, ref BodyB.Inertia, ref tempRotation);
            Matrix3.a(ref tempRotation, ref BodyB.InverseRotation, ref relativeRotation);
            Matrix3.A(ref relativeRotation, ref angularVelocityA, out BodyB.AngularMomentum);
        }
        
        /// <summary>
        /// Position-level pass. It refreshes the cached frames once per step, falls back to
        /// SolvePosition while disabled, and otherwise checks each of the four points whose limit
        /// is not Double.MaxValue. The iteration arguments are not read.
        /// </summary>
        public virtual void Iterate(IClock clock, int iteration, int iterationCount)
        {
            if (clock.BcV != this.lastStep)
            {
                this.UpdateFrames();
                this.lastStep = clock.BcV;
            }

            if (this.IsDisabled)
            {
                this.SolvePosition();
                return;
            }

            if (this.BodyB == null)
            {
                Client.Logger.Error("JointConstraintP2.Iterate Error: Body2 is null", null);
                return;
            }

            double timeStep = clock.c();
            double inverseTimeStep = 1.0 / timeStep;

            for (int i = 0; i < 4; i++)
            {
                if (MinDistances[i] == Double.MaxValue)
                {
                    continue;
                }
                
                // Velocity of the B point relative to the A point: the linear velocity difference
                // plus the difference of the cached angular factors applied to each body's angular
                // momentum.
                DoubleVector3 velocityB;
                DoubleVector3.A(ref BodyB.Momentum, BodyB.InverseMass, out velocityB);

                DoubleVector3 relativeVelocity;
                DoubleVector3.A(ref BodyA.Momentum, BodyA.InverseMass, out relativeVelocity);

                DoubleVector3.B(ref velocityB, ref relativeVelocity, out relativeVelocity);

                DoubleVector3 angularB;
                Matrix3.A(ref angularFactorB[i], ref BodyB.AngularMomentum, out angularB);

                DoubleVector3 angularA;
                Matrix3.A(ref angularFactorA[i], ref BodyA.AngularMomentum, out angularA);

                DoubleVector3 pointVelocity;
                DoubleVector3.B(ref angularB, ref angularA, out pointVelocity);

                DoubleVector3.a(ref pointVelocity, ref relativeVelocity, out pointVelocity);

                // The error expected at the end of the step if nothing acts: the cached error plus
                // the point velocity times the step length.
                DoubleVector3 predictedError;
                DoubleVector3.A(ref pointVelocity, timeStep, out predictedError);

                DoubleVector3.a(ref axisErrors[i], ref predictedError, out predictedError);

                double errorSq = predictedError.b();

                // Example: a limit of 0.05 and a predicted error of length 0.2 scale the error by
                // 0.25, giving a correction of length 0.15 back toward the limit, which is then
                // divided by the step to become a velocity.
                if (errorSq > MinDistancesSq[i])
                {
                    double error = Pipes.MathUtil.H(errorSq);

                    DoubleVector3 clampedError;
                    if (error > 0.001)
                    {
                        DoubleVector3.A(ref predictedError, MinDistances[i] / error, out clampedError);
                    }
                    else
                    {
                        continue;
                    }
                    
                    DoubleVector3 correction;
                    DoubleVector3.B(ref clampedError, ref predictedError, out correction);

                    DoubleVector3.A(ref correction, inverseTimeStep, out correction);
                    
                    DoubleVector3 impulseDirection;
                    // The needed velocity change is the correction velocity minus the current
                    // point velocity. Its B() value is used as the magnitude, which is skipped
                    // below 0.001 and capped at 25 for a single step.
                    DoubleVector3.B(ref correction, ref pointVelocity, out impulseDirection);

                    double magnitude = impulseDirection.B();
                    if (magnitude < 0.001)
                    {
                        continue;
                    }

                    // BodyB always takes part; ApplyToBodyA decides whether BodyA shares the
                    // correction.
                    bool applyA = this.ApplyToBodyA;
                    bool applyB = true;
                    if (!applyA && !applyB)
                    {
                        continue;
                    }

                    if (magnitude > 25.0)
                    {
                        magnitude = 25.0;
                    }

                    // For each body taking part, adds its inverse mass plus DoubleVector3.b of the
                    // direction with that body's effective-mass image. Leaving BodyA out therefore
                    // lowers the sum and enlarges BodyB's impulse.
                    double effectiveMass = 0.0;
                    if (applyA)
                    {
                        DoubleVector3 responseA;
                        Matrix3.A(ref effectiveMassA[i], ref impulseDirection, out responseA);
                        effectiveMass += DoubleVector3.b(ref impulseDirection, ref responseA) + this.BodyA.InverseMass;
                    }

                    if (applyB)
                    {
                        DoubleVector3 responseB;
                        Matrix3.A(ref effectiveMassB[i], ref impulseDirection, out responseB);
                        effectiveMass += DoubleVector3.b(ref impulseDirection, ref responseB) + this.BodyB.InverseMass;
                    }

                    DoubleVector3 impulse = impulseDirection * (magnitude / effectiveMass);

                    // The bodies receive equal and opposite impulses, each applied at its own
                    // world point for this index.
                    if (applyA)
                    {
                        DoubleVector3 negatedImpulse = -impulse;
                        this.BodyA.AddImpulseAt(this.worldAxesA[i], negatedImpulse);
                    }
                    if (applyB)
                    {
                        this.BodyB.AddImpulseAt(this.worldAxesB[i], impulse);
                    }
                }
            }
        }

        /// <summary>
        /// Velocity-level pass over axes 0–2 only, for axes whose AxisMask component is non-zero.
        /// It pulls each predicted error toward length 0.005 through AddForce and Torque rather
        /// than AddImpulseAt. It does nothing while IsDisabled and refreshes the frames once per
        /// step, as Iterate does.
        /// </summary>
        public virtual void SolveVelocity(IClock clock)
        {
            if (this.IsDisabled)
            {
                return;
            }

            if (clock.BcV != this.lastStep)
            {
                this.UpdateFrames();
                this.lastStep = clock.BcV;
            }

            for (int pass = 1; pass <= 1; pass++)
            {
                double timeStep = clock.c();
                double inverseTimeStep = 1.0 / timeStep;

                for (int i = 0; i < 3; i++)
                {
                    if (AxisMask.A(i) == 0.0)
                    {
                        continue;
                    }

                    DoubleVector3 relativeVelocity = BodyB.Momentum * BodyB.InverseMass - BodyA.Momentum * BodyA.InverseMass;
                    DoubleVector3 pointVelocity = angularFactorB[i] * BodyB.AngularMomentum - angularFactorA[i] * BodyA.AngularMomentum + relativeVelocity;
                    DoubleVector3 predictedError = axisErrors[i] + pointVelocity * timeStep;
                    double errorSq = predictedError.b();
                    // 0.000025 is 0.005 squared, so only errors longer than 0.005 are corrected,
                    // toward a target of exactly that length in the same direction.
                    if (errorSq > 0.000025)
                    {
                        double error = Pipes.MathUtil.H(errorSq);
                        DoubleVector3 target = DoubleVector3.aOu;
                        if (error > 0.0)
                        {
                            target = predictedError * (0.005 / error);
                        }

                        DoubleVector3 targetVelocity = (target - predictedError) * inverseTimeStep;
                        DoubleVector3 impulseDirection = targetVelocity - pointVelocity;
                        double magnitude = impulseDirection.B();
                        if (magnitude < 0.001)
                        {
                            continue;
                        }

                        bool applyA = this.ApplyToBodyA;
                        bool applyB = true;
                        if (!applyA && !applyB)
                        {
                            continue;
                        }

                        double effectiveMass = 0.0;
                        if (applyA)
                        {
                            effectiveMass += impulseDirection.a(effectiveMassA[i] * impulseDirection) + this.BodyA.InverseMass;
                        }

                        if (applyB)
                        {
                            effectiveMass += impulseDirection.a(effectiveMassB[i] * impulseDirection) + this.BodyB.InverseMass;
                        }

                        double impulseScale = magnitude / effectiveMass;

                        // The mask component caps the scale, so it works both as an on/off switch
                        // and as a strength limit; for example, a scale of 3.0 with a mask of 0.5
                        // becomes 0.5.
                        if (impulseScale > this.AxisMask.A(i))
                        {
                            impulseScale = this.AxisMask.A(i);
                        }
                        DoubleVector3 impulse = impulseDirection * impulseScale;
                        if (applyA)
                        {
                            // Torque comes from worldAxesA[i].A(impulse) and is subtracted for
                            // BodyA and added for BodyB, matching the opposite forces.
                            BodyA.Torque -= this.worldAxesA[i].A(impulse);
                            BodyA.AddForce(-impulse);
                        }
                        if (applyB)
                        {
                            BodyB.Torque += this.worldAxesB[i].A(impulse);
                            BodyB.AddForce(impulse);
                        }
                    }
                }
            }

            // Removes 40% of the velocity difference over one step, scaled by the summed inverse
            // masses. Example: a difference of 1.0, masses of 2 and 2 with ApplyToBodyA, and a
            // step of 0.02 give inverseMassSum (0.5+0.5)×0.02 = 0.02 and a force of 0.4/0.02 = 20
            // on BodyB, negated on BodyA.
            if (this.ApplyDamping)
            {
                DoubleVector3 velocityA = BodyA.GetVelocity();
                DoubleVector3 velocityB = BodyB.GetVelocity();
                DoubleVector3 velocityDifference = velocityA - velocityB;
                double damping = 0.4;
                DoubleVector3 remaining = velocityDifference * (1.0 - damping);
                double inverseMassSum = 1.0 / this.BodyB.Mass;
                if (this.ApplyToBodyA)
                {
                    inverseMassSum += 1.0 / this.BodyA.Mass;
                }
                inverseMassSum *= clock.c();
                DoubleVector3 dampingForce = (velocityDifference - remaining) / inverseMassSum;

                if (this.ApplyToBodyA)
                {
                    BodyA.AddForce(-dampingForce);
                }
                BodyB.AddForce(dampingForce);
            }
        }

        /// <summary>
        /// Writes the vector's components into antisymmetric field pairs (PU/PV, Pu/Pw, PW/PX) and
        /// zeros Pt, Pv and Px. The fields are set one by one, so the same target matrix is reused
        /// on each call.
        /// </summary>
        private void BuildCrossMatrix(DoubleVector3 vector, ref Matrix3 matrix)
        {
            matrix.Pt = 0.0;
            matrix.PU = -vector.A(2);
            matrix.Pu = vector.A(1);
            matrix.PV = vector.A(2);
            matrix.Pv = 0.0;
            matrix.PW = -vector.A(0);
            matrix.Pw = -vector.A(1);
            matrix.PX = vector.A(0);
            matrix.Px = 0.0;
        }

        /// <summary>
        /// Builds the four local points, allocates the per-point matrices on the first call, and
        /// then handles each point whose limit is not Double.MaxValue or whose axis is masked in.
        /// For such a point it moves both points to world space, derives angular factors from the
        /// skew matrices and each body's WorldInverseInertia, and records the error as the B point
        /// minus the A point plus the body separation.
        /// </summary>
        private void UpdateFrames()
        {
            localAxesA[3].A(ref AnchorA);
            localAxesB[3].A(ref AnchorB);
            for (int i = 0; i < 3; i++)
            {
                RotationA.A(i, ref axisA);
                RotationB.A(i, ref axisB);
                DoubleVector3.a(ref this.AnchorA, ref this.axisA, out this.localAxesA[i]);
                DoubleVector3.a(ref this.AnchorB, ref this.axisB, out this.localAxesB[i]);
            }

            // All four slots of the four arrays are filled together, so checking element 0 of
            // angularFactorA covers all of them.
            if (angularFactorA[0] == null)
            {
                for (int i = 0; i < angularFactorA.Length; i++)
                {
                    angularFactorA[i] = new Matrix3(true);
                    angularFactorB[i] = new Matrix3(true);
                    effectiveMassA[i] = new Matrix3(true);
                    effectiveMassB[i] = new Matrix3(true);
                }
            }
            
            DoubleVector3.B(ref BodyB.Position, ref BodyA.Position, out separation);
            for (int j = 0; j < 4; j++)
            {
                if (this.MinDistances[j] != Double.MaxValue || (j != 3 && this.AxisMask.A(j) != 0.0))
                {
                    Matrix3.A(ref this.BodyA.Orientation, ref this.localAxesA[j], out this.worldAxesA[j]);
                    Matrix3.A(ref this.BodyB.Orientation, ref this.localAxesB[j], out this.worldAxesB[j]);

                    this.BuildCrossMatrix(this.worldAxesA[j], ref this.skewA);
                    this.BuildCrossMatrix(this.worldAxesB[j], ref this.skewB);

                    Matrix3.A(ref this.skewA, ref this.skewATransformed);

                    Matrix3.A(ref this.skewB, ref this.skewBTransformed);

                    Matrix3.a(ref this.skewATransformed, ref this.BodyA.WorldInverseInertia, ref this.angularFactorA[j]);
                    Matrix3.a(ref this.skewBTransformed, ref this.BodyB.WorldInverseInertia, ref this.angularFactorB[j]);

                    // BodyA's term is refreshed only when BodyA takes part; otherwise neither
                    // solver reads it.
                    if (ApplyToBodyA)
                    {
                        Matrix3.a(ref angularFactorA[j], ref skewA, ref effectiveMassA[j]);
                    }

                    Matrix3.a(ref angularFactorB[j], ref skewB, ref effectiveMassB[j]);
                    DoubleVector3.B(ref worldAxesB[j], ref worldAxesA[j], out axisErrors[j]);
                    DoubleVector3.a(ref axisErrors[j], ref separation, out axisErrors[j]);
                }
            }
        }
    }
}
