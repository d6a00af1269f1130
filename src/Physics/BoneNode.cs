/*
 * Mirrors a Unity Transform hierarchy as a tree of BoneNode objects that cache local pose, world
 * pose, blended pose and two keyframe tracks for each bone. Build walks the transforms depth-first
 * and creates a node for each one. Once the whole tree exists, it runs UpdateWorldTransforms from
 * the root so that each child's world values are derived from its parent's. The other static
 * helpers recurse over Children in the same parent-first order. They reparent or restore
 * transforms, feed poses into LocalCurve or WorldCurve, and propagate blended poses; most of them
 * skip null children.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using AchievementsAndAds;
using Controls;

namespace Physics
{
	public partial class BoneNode
	{
        public List<BoneNode> Children = new List<BoneNode>();

        public DoubleVector3 LocalPosition;

        public Matrix3 LocalRotation;

        public BoneNode ParentBone;

        public DoubleVector3 WorldPosition;

        public DoubleVector3 BlendedPosition;

        public UnityEngine.Transform Transform;

        public Matrix3 WorldRotation;

        private UnityEngine.Transform originalParent;

        public KeyframeTrack LocalCurve = new KeyframeTrack(true);

        public Matrix3 BlendedRotation = new Matrix3();

        public KeyframeTrack WorldCurve = new KeyframeTrack(true);

        public Matrix3 InverseWorldRotation = new Matrix3();

		/// <summary>
		/// World fields are seeded from the transform's local values, so they are correct only for
		/// a root until UpdateWorldTransforms recomputes them. originalParent is captured here so
		/// that RestoreParent can undo Reparent later, and each curve gets an initial position
		/// entry and an initial rotation entry.
		/// </summary>
		public BoneNode(UnityEngine.Transform transform)
		{
            Transform = transform;
            originalParent = transform.parent;
            WorldPosition = new DoubleVector3(Transform.localPosition);
            WorldRotation = new Matrix3(Transform.localRotation);
            InverseWorldRotation = WorldRotation.d();

            LocalPosition = new DoubleVector3(transform.localPosition);
            LocalRotation = new Matrix3(transform.localRotation);
			LocalCurve.A(LocalPosition);
			LocalCurve.A(LocalRotation.B());
            WorldCurve.A(WorldPosition);
            WorldCurve.A(WorldRotation.B());
		}

		/// <summary>
		/// The top-level call passes a null parent. Only that call runs UpdateWorldTransforms,
		/// after every descendant has been built, so world values are computed once over the
		/// complete tree rather than again for each subtree.
		/// </summary>
		public static BoneNode Build(UnityEngine.Transform transform, BoneNode parent)
		{
			BoneNode bone = new BoneNode(transform);
			bone.ParentBone = parent;
			for (int i = 0; i < transform.childCount; i++)
			{
				BoneNode child = Build(transform.GetChild(i), bone);
				bone.Children.Add(child);
			}
			if (parent == null)
			{
				UpdateWorldTransforms(bone);
			}
			return bone;
		}
		
		/// <summary>
		/// Detaches the subtree bottom-up: each child is released before this node clears its list
		/// and drops its parent and transform references.
		/// </summary>
		public static void Release(BoneNode bone)
		{
			for (int i = 0; i < bone.Children.Count; i++)
			{
				Release(bone.Children[i]);
			}
			bone.Children.Clear();
			bone.ParentBone = null;
			bone.Transform = null;
		}
		
		/// <summary>
		/// Checks only direct children, comparing transform names, and returns the first match or
		/// null; Ragdoll.FindBone performs the deep search.
		/// </summary>
		public BoneNode FindChild(string name)
		{
			foreach (BoneNode current in this.Children)
			{
				if (current.Transform.name == name)
				{
					return current;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Moves every transform in the subtree directly under the given parent, which flattens the
		/// hierarchy; the guard stops a transform from being made its own parent. Ragdoll.Active
		/// passes the root's current parent, so the root keeps its parent while its descendants
		/// become its siblings.
		/// </summary>
		public static void Reparent(BoneNode bone, UnityEngine.Transform parent)
		{
			if (bone.Transform != parent)
			{
				bone.Transform.parent = parent;
			}
			for (int i = 0; i < bone.Children.Count; i++)
			{
				BoneNode child = bone.Children[i];
				if (child != null)
				{
					Reparent(child, parent);
				}
			}
		}
		
		/// <summary>
		/// Puts each transform back under the parent recorded in the constructor, undoing Reparent
		/// for the whole subtree.
		/// </summary>
		public static void RestoreParent(BoneNode bone)
		{
			bone.Transform.parent = bone.originalParent;
			for (int i = 0; i < bone.Children.Count; i++)
			{
				BoneNode child = bone.Children[i];
				if (child != null)
				{
					RestoreParent(child);
				}
			}
		}
		
		/// <summary>
		/// Hands each bone's LocalPosition, together with an orientation value taken from
		/// LocalRotation.B(), to LocalCurve.a by reference, parent before children.
		/// </summary>
		public static void ApplyLocalCurve(BoneNode bone)
		{
			Orientation orientation = bone.LocalRotation.B();
			bone.LocalCurve.a(ref bone.LocalPosition, ref orientation);
			for (int i = 0; i < bone.Children.Count; i++)
			{
				BoneNode child = bone.Children[i];
				if (child != null)
				{
					ApplyLocalCurve(child);
				}
			}
		}
		
		public static void ApplyWorldPose(BoneNode bone)
		{
			bone.LocalCurve.a(bone.LocalPosition, bone.LocalRotation.B());
			for (int i = 0; i < bone.Children.Count; i++)
			{
				BoneNode child = bone.Children[i];
				if (child != null)
				{
					ApplyWorldPose(child);
				}
			}
		}
		
		/// <summary>
		/// For each child, the world rotation is the parent world rotation times the child's local
		/// rotation, and the world position is the parent rotation applied to the local position
		/// plus the parent world position. Example: a parent at (0,1,0) with identity rotation and
		/// a child local position of (0,0.5,0) gives a child world position of (0,1.5,0).
		/// InverseWorldRotation is refreshed before recursing, so grandchildren read fresh parent
		/// values.
		/// </summary>
		public static void UpdateWorldTransforms(BoneNode bone)
		{
			// The root's own world values are only read here, so they must already be set.
			Matrix3 rotation = bone.WorldRotation;
			DoubleVector3 position = bone.WorldPosition;
			for (int i = 0; i < bone.Children.Count; i++)
			{
				BoneNode child = bone.Children[i];
				if (child != null)
				{
					child.WorldRotation = rotation * child.LocalRotation;
					Matrix3.a(ref child.WorldRotation, ref child.InverseWorldRotation);
                    child.WorldPosition = rotation * child.LocalPosition + position;
					UpdateWorldTransforms(child);
				}
			}
		}
		
		/// <summary>
		/// Performs the same parent-to-child composition as UpdateWorldTransforms, but on
		/// BlendedRotation and BlendedPosition. The caller must therefore set the root's blended
		/// values first, as Ragdoll.ResetPose and ApplyRootPose do. The blend flag chooses which of
		/// two WorldCurve methods receives each child's result.
		/// </summary>
		public static void UpdateBlendedPoses(BoneNode bone, bool blend)
		{
			for (int i = 0; i < bone.Children.Count; i++)
			{
				BoneNode child = bone.Children[i];
				if (child != null)
				{
					Matrix3.a(ref bone.BlendedRotation, ref child.LocalRotation, ref child.BlendedRotation);
                    Matrix3.A(ref bone.BlendedRotation, ref child.LocalPosition, out child.BlendedPosition);
                    DoubleVector3.a(ref child.BlendedPosition, ref bone.BlendedPosition, out child.BlendedPosition);
					Orientation orientation = child.BlendedRotation.B();
					if (blend)
					{
                        child.WorldCurve.a(child.BlendedPosition, orientation);
					}
					else
					{
                        child.WorldCurve.A(child.BlendedPosition, orientation);
					}
					UpdateBlendedPoses(child, blend);
				}
			}
		}
	}
}
