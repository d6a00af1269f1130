/*
 * Pairs a parent ChainLink and a child ChainLink with the ConstraintJoint that binds their bodies,
 * plus the parent-relative Rotation and Offset that Ragdoll computes for the pair.
 */
using AchievementsAndAds;
using Controls;

namespace Physics
{
	public class JointLink
	{
        public bool IsEnabled;

        public ConstraintJoint Solver;

        public DoubleVector3 PivotPoint;

        public Matrix3 Frame;

        public ConstraintJoint ChildSolver;

        public ChainLink ParentNode;

        public DoubleVector3 Anchor;

        public Matrix3 Rotation;

        public DoubleVector3 Offset;

        public ChainLink ChildNode;
	}
}
