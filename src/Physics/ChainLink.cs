/*
 * Data record for one simulated segment of a ragdoll. Ragdoll.AddLink fills in its body, bones and
 * frames, BuildHierarchy sets ParentLink and ChildLinks, and CreateJointLink attaches the
 * JointLink that binds it to its parent link's body.
 */
using System.Collections.Generic;
using AchievementsAndAds;
using Controls;

namespace Physics
{
	public class ChainLink
	{
		public DoubleVector3 PivotOffset;
		
		public bool IsRigid;
		
		public DoubleVector3 Anchor;
		
		public JointLink JointLink;
		
		public BoneNode ChildBone;
		
		public Matrix3 LocalRotation;
		
		public DoubleVector3 LocalOffset;

		public Matrix3 ReferenceRotation;

		public ChainLink ParentLink;

		public bool ApplyCorrection;

		public DoubleVector3 Center;

		public Matrix3 Axes;

		public Matrix3 LocalFrame;

		public DoubleVector3 StartPoint;

		public Matrix3 BoneRotation;
		
		public List<ChainLink> ChildLinks = new List<ChainLink>();
		
		public BoneNode ProxyBone;

		public bool IsKinematic;
		
		public bool IsActive;
		
		public bool IsJointEnabled;
		
		public RigidBody Body;
		
		public BoneNode Bone;

		public BoneNode StartBone;
		
        /// <summary>
        /// Only IsKinematic is set here; Ragdoll.AddLink later sets IsActive and IsJointEnabled to
        /// true.
        /// </summary>
        public ChainLink()
        {
			this.IsKinematic = false;
        }
		
		public BoneNode StopBone;
	}
}
