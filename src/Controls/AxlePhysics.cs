/*
 * Couples a player chain link's body (side B) to a base rigid body (side A) through this
 * constraint joint. It also keeps two child joints that tie the same base body to two car links.
 * The constructor fixes the anchors and rotations on both sides. Each solver pass steps the child
 * joints before this joint. In SolveVelocity, between those two steps, the child anchors and this
 * joint's side B are rebuilt from the current bone data.
 */
namespace Controls
{
    using Physics;
    using Pipes;
    using AchievementsAndAds;
    using J;

    public class AxlePhysics : ConstraintJoint
    {
        /// <summary>
        /// Child joints from the base body to each car link; this class steps them inside its own
        /// Iterate and SolveVelocity overrides.
        /// </summary>
        private ConstraintJoint firstJoint;
        private ConstraintJoint secondJoint;
        public bool useDynamicHeight = true;
        private RigidBody baseBody;
        private ChainLink playerLink;
        private ChainLink firstLink;
        private ChainLink secondLink;

        public AxlePhysics(ChainLink car1, ChainLink car2, ChainLink player, RigidBody input)
        {
            this.firstLink = car1;
            this.secondLink = car2;
            this.playerLink = player;
            this.baseBody = input;
            this.BodyA = this.baseBody;
            this.BodyB = this.playerLink.Body;
            this.ApplyToBodyA = false;
            // All four limits of this joint are set to double.MaxValue, unlike the tighter limits
            // given to the child joints below.
            for (int i = 0; i < 4; i++)
            {
                this.MinDistances[i] = 1.7976931348623157E+308;
            }
            this.useDynamicHeight = true;
            // The point (0, 0.1, 0) is carried outward through three stages, each a rotation
            // followed by an offset: the bone's pX/pV pair, then the link's LocalRotation and
            // LocalOffset, then player.Axes and Center. The link-stage result becomes side B, and
            // the last stage, re-expressed against input's Position and Orientation, becomes side
            // A.
            Matrix3 identity = Matrix3.C();
            DoubleVector3 offset = new DoubleVector3(0.0, 0.1, 0.0);
            Matrix3 boneRotation = new Matrix3(player.Bone.pX).d() * identity;
            DoubleVector3 boneOffset = new Matrix3(player.Bone.pX).d() * (offset - new DoubleVector3(player.Bone.pV));
            Matrix3 linkRotation = player.LocalRotation * boneRotation;
            DoubleVector3 linkOffset = (player.LocalRotation * boneOffset) + playerLink.LocalOffset;
            Matrix3 worldRotation = player.Axes * linkRotation;
            DoubleVector3 worldOffset = (player.Axes * linkOffset) + playerLink.Center;
            Matrix3 bodyRotation = input.Orientation.d() * worldRotation;
            DoubleVector3 bodyOffset = input.Orientation.d() * (worldOffset - input.Position);
            this.AnchorB = linkOffset;
            this.RotationB = linkRotation;
            this.AnchorA = bodyOffset;
            this.RotationA = bodyRotation;
            RigidBody body = input;
            DoubleVector3 anchorB = DoubleVector3.aOu;
            bool applyToBodyA = false;
            DoubleVector3 anchorA = DoubleVector3.aOu;
            // Both child joints share the base body and these anchors and differ only in the car
            // link. Both get the same limits: 0.05 on index 0, double.MaxValue on 1, and 0.01 on 2
            // and 3.
            this.firstJoint = new ConstraintJoint(body, firstLink.Body, anchorA, anchorB, applyToBodyA);
            this.firstJoint.MinDistances[0] = 0.05;
            this.firstJoint.MinDistances[1] = 1.7976931348623157E+308;
            this.firstJoint.MinDistances[2] = 0.01;
            this.firstJoint.MinDistances[3] = 0.01;
            this.secondJoint = new ConstraintJoint(body, secondLink.Body, anchorA, anchorB, applyToBodyA);
            this.secondJoint.MinDistances[0] = 0.05;
            this.secondJoint.MinDistances[1] = 1.7976931348623157E+308;
            this.secondJoint.MinDistances[2] = 0.01;
            this.secondJoint.MinDistances[3] = 0.01;
            // These replace the anchors passed to the constructors with each car bone's pV on side
            // A; UpdateWheelPositions rewrites them again on every velocity pass.
            this.firstJoint.AnchorA = new DoubleVector3(firstLink.Bone.pV);
            this.firstJoint.AnchorB = DoubleVector3.aOu;
            this.firstJoint.RotationB = Matrix3.C();
            this.firstJoint.RotationA = Matrix3.C();
            this.secondJoint.AnchorA = new DoubleVector3(secondLink.Bone.pV);
            this.secondJoint.AnchorB = DoubleVector3.aOu;
            this.secondJoint.RotationB = Matrix3.C();
            this.secondJoint.RotationA = Matrix3.C();
        }

        public override void Iterate(IClock descriptor, int playerPhysicsIndex, int playerPhysicsCount)
        {
            this.firstJoint.Iterate(descriptor, playerPhysicsIndex, playerPhysicsCount);
            this.secondJoint.Iterate(descriptor, playerPhysicsIndex, playerPhysicsCount);
            base.Iterate(descriptor, playerPhysicsIndex, playerPhysicsCount);
        }

        public override void SolveVelocity(IClock descriptor)
        {
            this.firstJoint.SolveVelocity(descriptor);
            this.secondJoint.SolveVelocity(descriptor);
            // Anchors are refreshed after the child joints solve and before the base call, so this
            // joint's own velocity solve uses a side B built from the current bones rather than
            // from the previous pass.
            this.UpdateWheelPositions();
            base.SolveVelocity(descriptor);
        }

        public void SolvePosition()
        {
        }

        public void ClearState()
        {
        }

        public void SetWheelsActive(bool value)
        {
            this.firstJoint.IsDisabled = value;
            this.secondJoint.IsDisabled = value;
        }

        public void SetActive(bool value)
        {
            this.IsDisabled = value;
        }

        public void UpdateWheelPositions()
        {
            DoubleVector3 firstAxis = this.firstLink.Bone.pX.A(2);
            DoubleVector3 firstPivot = this.firstLink.Bone.pV;
            DoubleVector3 secondAxis = this.secondLink.Bone.pX.A(2);
            DoubleVector3 secondPivot = this.secondLink.Bone.pV;
            double firstTilt = MathUtil.C(firstAxis.A(1) * 0.04);
            double secondTilt = MathUtil.C(secondAxis.A(1) * 0.04);
            this.firstJoint.AnchorA = this.firstLink.Bone.pV;
            this.firstJoint.AnchorA.A(1, firstTilt - 0.01);
            this.firstJoint.RotationA = this.firstLink.Bone.pX * this.firstLink.LocalRotation.d();
            this.firstJoint.AnchorB = DoubleVector3.aOu;
            this.firstJoint.RotationB = Matrix3.C();
            this.secondJoint.AnchorA = this.secondLink.Bone.pV;
            this.secondJoint.AnchorA.A(1, secondTilt - 0.01);
            this.secondJoint.RotationA = this.secondLink.Bone.pX * this.secondLink.LocalRotation.d();
            Matrix3 identity = Matrix3.C();
            // With useDynamicHeight off, the height is 0.1, the same offset the constructor used.
            // Otherwise MathUtil.F combines the two car pivots' component 1, each less MathUtil.C
            // of its tilt, and 0.06 is added.
            double height = !this.useDynamicHeight ? 0.1 : ((MathUtil.F(-MathUtil.C(firstTilt) + firstPivot.A(1), -MathUtil.C(secondTilt) + secondPivot.A(1)) + 0.06));
            DoubleVector3 offset = new DoubleVector3(0.0, height, 0.0);
            // This is the same bone-then-link chain as in the constructor, but only side B is
            // rewritten; side A keeps the body-relative anchor and rotation set at construction.
            Matrix3 boneRotation = this.playerLink.Bone.pX.d() * identity;
            DoubleVector3 boneOffset = this.playerLink.Bone.pX.d() * (offset - this.playerLink.Bone.pV);
            Matrix3 linkRotation = this.playerLink.LocalRotation * boneRotation;
            DoubleVector3 linkOffset = (this.playerLink.LocalRotation * boneOffset) + this.playerLink.LocalOffset;
            this.AnchorB = linkOffset;
            this.RotationB = linkRotation;
        }
    }
}
