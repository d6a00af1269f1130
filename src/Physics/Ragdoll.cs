/*
 * Drives a skeleton as rigid bodies joined by ConstraintJoints. AddLink creates one ChainLink per
 * simulated bone, and BuildHierarchy ties each link to its nearest linked ancestor and gives every
 * non-root link a joint. Initialize reads the source skeleton, computes world transforms and joint
 * frames, and copies the pose to the proxy skeleton. During simulation SolveJoints and
 * SolveVelocities run the solvers, ResetPose writes body orientations back into bones and curves,
 * and Interpolate samples those curves onto the proxy transforms. Both skeletons must have
 * matching names and child order, because bones are looked up by name and poses are copied by
 * child index.
 */
using System.Collections.Generic;
using AchievementsAndAds;
using Controls;
using J;

namespace Physics
{
	public class Ragdoll
	{
        public bool HasLinks;

		private BoneNode sourceRoot;

		private bool isStarted;

		private BoneNode proxyRoot;

		private List<ChainLink> links = new List<ChainLink>();

		private ChainLink rootLink;

		private IClock clock;

		private bool isActive;

		private List<JointLink> jointLinks = new List<JointLink>();

		public Ragdoll(IClock clock, BoneNode sourceRoot, BoneNode proxyRoot, bool active)
		{
			this.proxyRoot = proxyRoot;
			this.sourceRoot = sourceRoot;
			this.clock = clock;
			this.isStarted = false;
			this.Active = active;
		}

		/// <summary>
		/// Setting true flattens the proxy hierarchy under the proxy root's parent, and setting
		/// false restores the recorded parents. Interpolate reads the same flag to choose
		/// WorldCurve over LocalCurve.
		/// </summary>
		public bool Active
		{
			get
			{
				return this.isActive;
			}
			set
			{
				this.isActive = value;
				if (this.isActive)
				{
					BoneNode.Reparent(this.proxyRoot, this.proxyRoot.Transform.parent);
					return;
				}
				BoneNode.RestoreParent(this.proxyRoot);
			}
		}
		
		/// <summary>
		/// Places the body at the midpoint of the bone and child-bone world positions, or at the
		/// bone itself when there is no child, shifted by offset in the link's axes. It also stores
		/// the frames needed to map the body pose back to a bone pose. The proxy bone is found by
		/// the same name.
		/// </summary>
		public ChainLink AddLink(string boneName, string childBoneName, DoubleVector3 offset, double mass, Matrix3 referenceRotation, Matrix3 localFrame, bool option1, double value1, double value2, bool option2, DoubleVector3 pivotOffset, DoubleVector3 anchor, bool isRigid, bool applyCorrection = true)
		{
			BoneNode bone = FindBone(this.sourceRoot, boneName);
			BoneNode childBone = null;
			if (!string.IsNullOrEmpty(childBoneName))
			{
				childBone = FindBone(this.sourceRoot, childBoneName);
			}
			DoubleVector3 start = new DoubleVector3(bone.WorldPosition);
			DoubleVector3 end = start;
			if (childBone != null)
			{
				end = new DoubleVector3(childBone.WorldPosition);
			}
			DoubleVector3 center = (start + end) / 2.0;
			Matrix3 axes = Matrix3.C();
            // The Y axis points from the bone toward the child bone. Comparing axisY against the
            // fixed vectors aOr and aOR decides which of them seeds the other two axes.
            if (childBone != null)
            {
                DoubleVector3 axisY = end - start;
                axisY.B();
                DoubleVector3 axisX = DoubleVector3.aOr;
                DoubleVector3 axisZ = DoubleVector3.aOR;
                if (axisX.a(axisY) > axisZ.a(axisY))
                {
                    axisZ = axisX.A(axisY);
                    axisX = axisY.A(axisZ);
                }
                else
                {
                    axisX = axisY.A(axisZ);
                    axisZ = axisX.A(axisY);
                }
                axisZ.B();
                axisX.B();
                axes = new Matrix3(axisX, axisY, axisZ, true);
            }
            center += axes * offset;
			RigidBody body = new RigidBody(referenceRotation, mass, center, axes);
			ChainLink link = new ChainLink();
			link.Body = body;
            // LocalOffset expresses the bone start relative to the body centre in the body's axes,
            // and LocalRotation relates the bone's world rotation to those axes; ApplyLinkPose
            // uses both to map a body pose back to a bone pose.
            link.LocalOffset = axes.d() * (start - center);
			link.ReferenceRotation = referenceRotation;
			link.LocalFrame = localFrame;
			link.StartPoint = start;
			link.IsActive = true;
			link.Center = center;
			link.Axes = axes;
			link.ApplyCorrection = applyCorrection;
			link.BoneRotation = new Matrix3(bone.WorldRotation);
			link.LocalRotation = link.Axes.d() * link.BoneRotation;
			link.Bone = bone;
			link.ChildBone = childBone;
			link.ProxyBone = FindBone(this.proxyRoot, boneName);
			link.PivotOffset = pivotOffset;
			link.Anchor = anchor;
			link.IsRigid = isRigid;
			link.IsJointEnabled = true;
			link.IsActive = true;
			this.HasLinks = true;
			this.links.Add(link);
			return link;
		}
		
		/// <summary>
		/// Needs link.ParentLink, so BuildHierarchy calls it only after parents are assigned. The
		/// anchor argument becomes the solver's AxisMask, minDistances becomes its limits, and
		/// pivotPoint is only stored. Rotation and Offset place the child bone relative to the
		/// parent bone; they are carried through the parent link's frame into world space and then
		/// into the child body's frame to give the solver's A-side and B-side anchors and
		/// rotations.
		/// </summary>
		public JointLink CreateJointLink(ChainLink link, DoubleVector3 anchor, DoubleVector3 pivotPoint, DoubleVector3 minDistances, bool applyToBodyA)
		{
			JointLink jointLink = new JointLink();
			this.jointLinks.Add(jointLink);
			jointLink.PivotPoint = pivotPoint;
			jointLink.Anchor = anchor;
			jointLink.ParentNode = link.ParentLink;
			jointLink.ChildNode = link;
			jointLink.Solver = new ConstraintJoint(jointLink.ParentNode.Body, jointLink.ChildNode.Body, minDistances, anchor, applyToBodyA);
			jointLink.Rotation = new Matrix3(jointLink.ParentNode.Bone.WorldRotation).d() * new Matrix3(jointLink.ChildNode.Bone.WorldRotation);
            jointLink.Offset = new Matrix3(jointLink.ParentNode.Bone.WorldRotation).d() * (jointLink.ChildNode.Bone.WorldPosition - jointLink.ParentNode.Bone.WorldPosition);
			Matrix3 parentRotation = jointLink.ParentNode.LocalRotation * jointLink.Rotation;
            DoubleVector3 parentOffset = jointLink.ParentNode.LocalRotation * jointLink.Offset + jointLink.ParentNode.LocalOffset;
            Matrix3 worldRotation = jointLink.ParentNode.Axes * parentRotation;
            DoubleVector3 worldOffset = jointLink.ParentNode.Axes * parentOffset + jointLink.ParentNode.Center;
            Matrix3 childRotation = jointLink.ChildNode.Axes.d() * worldRotation;
            DoubleVector3 childOffset = jointLink.ChildNode.Axes.d() * (worldOffset - jointLink.ChildNode.Center);
			jointLink.Solver.AnchorA = parentOffset;
			jointLink.Solver.AnchorB = childOffset;
			jointLink.Solver.RotationA = parentRotation;
			jointLink.Solver.RotationB = childRotation;
			// Damping follows the child's ApplyCorrection flag, and a kinematic child starts
			// disabled so that SolvePosition drives it.
			jointLink.Solver.ApplyDamping = jointLink.ChildNode.ApplyCorrection;
			jointLink.IsEnabled = link.IsJointEnabled;
			jointLink.Solver.IsDisabled = link.IsKinematic;
			jointLink.ChildSolver = null;
			return jointLink;
		}
		
		/// <summary>
		/// Scales the vector by each body's mass before AddForce, so every link gets the same
		/// effect per unit mass.
		/// </summary>
		public void ApplyImpulse(DoubleVector3 impulse)
		{
			for (int i = 0; i < this.links.Count; i++)
			{
				this.links[i].Body.AddForce(impulse * this.links[i].Body.Mass);
			}
		}
		
        public virtual bool CanSimulate()
        {
            return false;
        }
		
        public void AttachBody(RigidBody body)
        {
        }
        
		/// <summary>
		/// Depth-first search by transform name that includes the root and returns the first match,
		/// or null if no bone matches.
		/// </summary>
		public static BoneNode FindBone(BoneNode root, string name)
		{
            if (root.Transform.name == name)
			{
				return root;
			}
            foreach (BoneNode child in root.Children)
			{
                if (child.Transform.name == name)
				{
					return child;
				}
                BoneNode found = FindBone(child, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Makes each non-root body follow its parent through SolvePosition, parent before child,
		/// starting at rootLink; BuildHierarchy must have run first.
		/// </summary>
		public void SyncFromRoot()
		{
			this.SolvePositions(this.rootLink);
		}
		
		public ChainLink GetLink(int index)
		{
			// Indices at or past LinkCount return null.
			if (this.LinkCount() <= index)
			{
				return null;
			}
			return this.links[index];
		}
		
		public int LinkCount()
		{
			return this.links.Count;
		}
		
		/// <summary>
		/// Works in two passes. Every link gets its parent before any joint is created, so joint
		/// creation can read ParentLink regardless of list order. A link with no linked ancestor
		/// becomes rootLink; if several have none, the last one in the list wins.
		/// </summary>
		public void BuildHierarchy()
		{
			for (int i = 0; i < this.links.Count; i++)
			{
				ChainLink parent = this.FindParentLink(this.links[i]);
				this.links[i].ParentLink = parent;
				if (parent == null)
				{
					this.rootLink = this.links[i];
				}
				else
				{
					parent.ChildLinks.Add(this.links[i]);
				}
			}
			for (int j = 0; j < this.links.Count; j++)
			{
				ChainLink link = this.links[j];
				if (link.ParentLink != null)
				{
					// The link's Anchor serves as both anchor and pivot point, PivotOffset
					// supplies the distance limits, and IsRigid decides whether the parent body is
					// also corrected.
					link.JointLink = this.CreateJointLink(link, link.Anchor, link.Anchor, link.PivotOffset, link.IsRigid);
				}
			}
		}
		
        /// <summary>
        /// Runs one Iterate per joint in link order; ConstraintJoint.Iterate does not read the 1, 1
        /// arguments.
        /// </summary>
        public virtual void SolveJoints()
        {
            foreach (ChainLink current in this.links)
            {
                if (current.JointLink != null)
                {
                    if (current.JointLink.Solver != null)
                    {
                        current.JointLink.Solver.Iterate(this.clock, 1, 1);
                    }
                }
            }
        }
		
        /// <summary>
        /// ApplyLinkPose writes the body orientations into bone rotations. The proxy root's blended
        /// pose is then seeded from its local pose before UpdateBlendedPoses reads it, and both
        /// curve sets are fed with blend false.
        /// </summary>
        public virtual void ResetPose()
		{
			if (this.HasLinks)
			{
				this.ApplyLinkPose(this.rootLink, Matrix3.C());
			}
			this.proxyRoot.BlendedPosition = this.proxyRoot.LocalPosition;
			this.proxyRoot.BlendedRotation = this.proxyRoot.LocalRotation;
			this.proxyRoot.WorldCurve.A(this.proxyRoot.BlendedPosition, this.proxyRoot.BlendedRotation.B());
			BoneNode.ApplyLocalCurve(this.proxyRoot);
			BoneNode.UpdateBlendedPoses(this.proxyRoot, false);
		}
		
        public virtual void PreStep(IClock clock)
        {
        }
        
		/// <summary>
		/// Runs only while isStarted is false. The order matters: the source root's world values
		/// are set from its local ones so that ComputeWorldTransforms has a base, joint frames use
		/// those world values, and only then is the pose copied to the proxy tree.
		/// </summary>
		public virtual void Initialize()
		{
			if (!this.isStarted)
			{
				this.ReadLocalTransforms(this.sourceRoot);
                this.sourceRoot.WorldRotation = this.sourceRoot.LocalRotation;
                Matrix3.a(ref this.sourceRoot.WorldRotation, ref this.sourceRoot.InverseWorldRotation);
				this.sourceRoot.WorldPosition = this.sourceRoot.LocalPosition;
				this.ComputeWorldTransforms(this.sourceRoot);
				this.ComputeJointFrames();
				this.CopyPose(this.sourceRoot, this.proxyRoot);
			}
		}
		
		public void Interpolate(double time)
		{
			this.InterpolateBone(this.proxyRoot, time, this.isActive);
		}
		
		/// <summary>
		/// Joints whose child link is inactive keep their current state.
		/// </summary>
		public void SetJointsDisabled(bool disabled)
		{
			for (int i = 0; i < this.jointLinks.Count; i++)
			{
				if (this.jointLinks[i].ChildNode.IsActive)
				{
					this.jointLinks[i].Solver.IsDisabled = disabled;
				}
			}
		}
		
		public virtual void SolveVelocities(IClock clock)
		{
			for (int i = 0; i < this.jointLinks.Count; i++)
			{
				this.jointLinks[i].Solver.SolveVelocity(clock);
			}
		}
		
        public void OnEnabled(bool enabled)
        {
        }
        
        /// <summary>
        /// Besides setting the flag, resets every body's orientation to its link's
        /// ReferenceRotation; once the flag is true, Initialize does nothing.
        /// </summary>
        public void SetStarted(bool started)
        {
            this.isStarted = started;
            this.OnEnabled(false);
            for (int i = 0; i < this.links.Count; i++)
            {
                this.links[i].Body.SetOrientation(this.links[i].ReferenceRotation);
            }
        }

        public void OnReset()
        {
        }
		
        /// <summary>
        /// Copies the source pose into the proxy tree and feeds it to LocalCurve, then rebuilds
        /// blended poses from the proxy root with blend true.
        /// </summary>
        public void ApplyRootPose()
        {
            this.CopyPose(sourceRoot, proxyRoot);
            BoneNode.ApplyWorldPose(proxyRoot);
            proxyRoot.BlendedPosition = proxyRoot.LocalPosition;
            proxyRoot.BlendedRotation = proxyRoot.LocalRotation;
            proxyRoot.WorldCurve.a(proxyRoot.BlendedPosition, proxyRoot.BlendedRotation.B());
            BoneNode.UpdateBlendedPoses(proxyRoot, true);
        }
		
		/// <summary>
		/// Places every body at its rest centre and axes as seen through the given rotation and
		/// position, and zeroes both momenta so the bodies start from rest.
		/// </summary>
		public void SetRootMotion(DoubleVector3 position, Matrix3 rotation)
		{
			for (int i = 0; i < this.links.Count; i++)
			{
				ChainLink link = this.links[i];
                link.Body.Position = rotation * link.Center + position;
                link.Body.Orientation = rotation * link.Axes;
                link.Body.Momentum = DoubleVector3.aOu;
                link.Body.AngularMomentum = DoubleVector3.aOu;
			}
		}
		
		/// <summary>
		/// For active child links, recomputes the child bone's rotation and offset relative to the
		/// parent bone, then the solver's RotationA and AnchorA in the parent body frame. The
		/// solver's B side is left unchanged.
		/// </summary>
		public void ComputeJointFrames()
		{
			for (int i = 0; i < this.jointLinks.Count; i++)
			{
				JointLink jointLink = this.jointLinks[i];
				if (jointLink.ChildNode.IsActive)
				{
                    Matrix3.a(ref jointLink.ParentNode.Bone.InverseWorldRotation, ref jointLink.ChildNode.Bone.WorldRotation, ref jointLink.Rotation);
                    DoubleVector3 offset = jointLink.ChildNode.Bone.WorldPosition - jointLink.ParentNode.Bone.WorldPosition;
                    Matrix3.A(ref jointLink.ParentNode.Bone.InverseWorldRotation, ref offset, out jointLink.Offset);
                    Matrix3.a(ref jointLink.ParentNode.LocalRotation, ref jointLink.Rotation, ref jointLink.Solver.RotationA);
                    Matrix3.A(ref jointLink.ParentNode.LocalRotation, ref jointLink.Offset, out offset);
                    DoubleVector3.a(ref offset, ref jointLink.ParentNode.LocalOffset, out jointLink.Solver.AnchorA);
				}
			}
		}

        public void SetDamping(bool damping)
        {
			for (int i = 0; i < this.jointLinks.Count; i++)
			{
                this.jointLinks[i].Solver.ApplyDamping = damping;
			}
        }
		
        public virtual bool IsReady()
        {
            return true;
        }
		
		private void ReadLocalTransforms(BoneNode bone)
		{
			bone.LocalPosition = new DoubleVector3(bone.Transform.localPosition);
			bone.LocalRotation.a(bone.Transform.localRotation);
			for (int i = 0; i < bone.Children.Count; i++)
			{
				if (bone.Children[i] != null)
				{
					this.ReadLocalTransforms(bone.Children[i]);
				}
			}
		}
		
		/// <summary>
		/// Walks both trees in parallel by child index, so the target must have a child at every
		/// index the source uses. The proxy root's own local values are left untouched, and only
		/// its descendants are copied.
		/// </summary>
		private void CopyPose(BoneNode source, BoneNode target)
		{
			if (target != this.proxyRoot)
			{
				target.LocalPosition.A(ref source.LocalPosition);
				target.LocalRotation.A(source.LocalRotation);
			}
			for (int i = 0; i < source.Children.Count; i++)
			{
				if (source.Children[i] != null)
				{
                    BoneNode targetChild = target.Children[i];
					if (targetChild != null)
					{
						this.CopyPose(source.Children[i], targetChild);
					}
				}
			}
		}
		
		/// <summary>
		/// Writes the curve samples for the given time onto each transform in the subtree, using
		/// WorldCurve when the ragdoll is active and LocalCurve otherwise.
		/// </summary>
		private void InterpolateBone(BoneNode bone, double time, bool useWorldCurve)
		{
			if (useWorldCurve)
			{
                bone.Transform.localPosition = bone.WorldCurve.A(time).A();
                bone.Transform.localRotation = bone.WorldCurve.a(time).A();
			}
			else
			{
                bone.Transform.localPosition = bone.LocalCurve.A(time).A();
                bone.Transform.localRotation = bone.LocalCurve.a(time).A();
			}

			for (int i = 0; i < bone.Children.Count; i++)
			{
				if (bone.Children[i] != null)
				{
					this.InterpolateBone(bone.Children[i], time, useWorldCurve);
				}
			}
		}
		
		private ChainLink FindLink(UnityEngine.Transform transform)
		{
			for (int i = 0; i < this.links.Count; i++)
			{
				if (this.links[i].Bone.Transform == transform)
				{
					return this.links[i];
				}
			}
			return null;
		}
		
		/// <summary>
		/// Walks up the transform parents, skipping bones that have no link, so a link's parent is
		/// its nearest linked ancestor; the topmost link gets null.
		/// </summary>
		private ChainLink FindParentLink(ChainLink link)
		{
			UnityEngine.Transform parent = link.Bone.Transform.parent;
			ChainLink parentLink = null;
			while (parent != null && parentLink == null)
			{
				parentLink = this.FindLink(parent);
				parent = parent.parent;
			}
			return parentLink;
		}
		
		private void SolvePositions(ChainLink link)
		{
			if (link.ParentLink != null)
			{
				link.JointLink.Solver.SolvePosition();
			}
			for (int i = 0; i < link.ChildLinks.Count; i++)
			{
				this.SolvePositions(link.ChildLinks[i]);
			}
		}
		
		/// <summary>
		/// Multiplies local rotations from bone upward, stopping before root, so passing root
		/// itself returns Matrix3.C() unchanged.
		/// </summary>
		private Matrix3 AccumulateRotation(BoneNode root, BoneNode bone)
		{
			BoneNode current = bone;
			Matrix3 result = Matrix3.C();
			while (current != root)
			{
				result = current.LocalRotation * result;
				current = current.ParentBone;
			}
			return result;
		}
		
		/// <summary>
		/// parentRotation accumulates rotation down the link chain. For a child link, the rotations
		/// of unlinked bones between it and its parent link are folded in first, and the bone's
		/// local rotation is whatever turns that into the body orientation times LocalRotation.
		/// Only the root link writes a position. Inactive links still advance parentRotation but
		/// leave their bones unchanged.
		/// </summary>
		private void ApplyLinkPose(ChainLink link, Matrix3 parentRotation)
		{
			Matrix3 localRotation;
			if (link.ParentLink != null)
			{
				Matrix3 chainRotation = this.AccumulateRotation(link.ParentLink.Bone, link.Bone.ParentBone);
				parentRotation *= chainRotation;
				localRotation = parentRotation.d() * link.Body.Orientation * link.LocalRotation;
				if (link.IsActive)
				{
					link.ProxyBone.LocalRotation = localRotation;
					link.Bone.LocalRotation = link.ProxyBone.LocalRotation;
				}
				parentRotation *= localRotation;
			}
			else
			{
                DoubleVector3 position = link.Body.Position + link.Body.Orientation * link.LocalOffset;
                link.ProxyBone.LocalPosition = position;
				link.Bone.LocalPosition = link.ProxyBone.LocalPosition;
				localRotation = parentRotation.d() * link.Body.Orientation * link.LocalRotation;
				if (link.IsActive)
				{
					link.ProxyBone.LocalRotation = localRotation;
					link.Bone.LocalRotation = link.ProxyBone.LocalRotation;
				}
				parentRotation *= localRotation;
			}
			for (int i = 0; i < link.ChildLinks.Count; i++)
			{
				this.ApplyLinkPose(link.ChildLinks[i], parentRotation);
			}
		}
		
		/// <summary>
		/// Performs the same composition as BoneNode.UpdateWorldTransforms; Initialize sets the
		/// source root's world values before calling it.
		/// </summary>
		private void ComputeWorldTransforms(BoneNode bone)
		{
			for (int i = 0; i < bone.Children.Count; i++)
			{
				BoneNode child = bone.Children[i];
				if (child != null)
				{
                    Matrix3.a(ref bone.WorldRotation, ref child.LocalRotation, ref child.WorldRotation);
                    Matrix3.a(ref child.WorldRotation, ref child.InverseWorldRotation);
                    Matrix3.A(ref bone.WorldRotation, ref child.LocalPosition, out child.WorldPosition);
                    DoubleVector3.a(ref bone.WorldPosition, ref child.WorldPosition, out child.WorldPosition);
					this.ComputeWorldTransforms(child);
				}
			}
		}
		
		/// <summary>
		/// Snapshot of the source skeleton's local transforms. Save builds a PoseData tree that
		/// mirrors the bones, and Restore writes it back by child index, so the bone tree must
		/// still have those children.
		/// </summary>
		public class PoseStore
		{
			private Ragdoll.PoseData pose;
			
			public void Restore(Ragdoll ragdoll)
			{
				this.RestoreBone(ragdoll.sourceRoot, this.pose);
			}
			
			public void Save(Ragdoll ragdoll)
			{
				this.pose = new PoseData();
				this.SaveBone(ragdoll.sourceRoot, this.pose);
			}

			private void RestoreBone(BoneNode bone, PoseData data)
			{
                bone.Transform.localPosition = data.Position;
                bone.Transform.localRotation = data.Rotation;
				for (int i = 0; i < data.ChildPoses.Count; i++)
				{
					this.RestoreBone(bone.Children[i], data.ChildPoses[i]);
				}
			}

			private void SaveBone(BoneNode bone, PoseData data)
			{
				data.Position = new UnityEngine.Vector3(bone.Transform.localPosition.x, bone.Transform.localPosition.y, bone.Transform.localPosition.z);
				data.Rotation.x = bone.Transform.localRotation.x;
				data.Rotation.y = bone.Transform.localRotation.y;
				data.Rotation.z = bone.Transform.localRotation.z;
				data.Rotation.w = bone.Transform.localRotation.w;
				for (int i = 0; i < bone.Children.Count; i++)
				{
					Ragdoll.PoseData childData = new Ragdoll.PoseData();
					this.SaveBone(bone.Children[i], childData);
					data.ChildPoses.Add(childData);
				}
			}
		}
		
		public class PoseData
		{
			public UnityEngine.Vector3 Position;
			
			public UnityEngine.Quaternion Rotation;
			
			public List<PoseData> ChildPoses = new List<PoseData>();
		}
	}
}
