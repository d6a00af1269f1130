// Stand-in for the Unity engine: Transform, an object's place in the tree (parent, children, pose).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentValue;
		private Vector3 localPositionValue = new Vector3(0f, 0f, 0f);
		private Quaternion localRotationValue = new Quaternion(0f, 0f, 0f, 1f);
		private Vector3 localScaleValue = new Vector3(1f, 1f, 1f);

		public bool hasChanged { get; set; } = true;

		public Transform parent
		{
			get { return this.parentValue; }
			set { this.SetParent(value); }
		}

		internal Transform root
		{
			get
			{
				Transform t = this;
				while (t.parentValue != null)
				{
					t = t.parentValue;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return this.children.Count; }
		}

		/// <summary>
		/// Keeps the local position, rotation and scale, so the world pose moves with the new
		/// parent; Unity's SetParent and parent setter by default keep the world pose and change
		/// the local values instead.
		/// </summary>
		internal void SetParent(Transform newParent)
		{
			if (this.parentValue == newParent)
			{
				return;
			}
			this.parentValue?.children.Remove(this);
			this.parentValue = newParent;
			newParent?.children.Add(this);
			this.hasChanged = true;
		}

		/// <summary>
		/// An index out of range throws ArgumentOutOfRangeException from the list, where Unity
		/// throws UnityException.
		/// </summary>
		public Transform GetChild(int index)
		{
			return this.children[index];
		}

		// Finds a descendant by a path of child names separated by '/'.
		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (child.gameObject.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name)
		{
			return this.Find(name);
		}

		public Vector3 localPosition
		{
			get { return this.localPositionValue; }
			set
			{
				this.localPositionValue = value;
				this.hasChanged = true;
			}
		}

		public Quaternion localRotation
		{
			get { return this.localRotationValue; }
			set
			{
				this.localRotationValue = value;
				this.hasChanged = true;
			}
		}

		public Vector3 localScale
		{
			get { return this.localScaleValue; }
			set
			{
				this.localScaleValue = value;
				this.hasChanged = true;
			}
		}

		public Vector3 position
		{
			get { return this.parentValue == null ? this.localPositionValue : this.parentValue.TransformPoint(this.localPositionValue); }
			set { this.localPosition = this.parentValue == null ? value : this.parentValue.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return this.parentValue == null ? this.localRotationValue : Mul(this.parentValue.rotation, this.localRotationValue); }
			set { this.localRotation = this.parentValue == null ? value : Mul(Inverse(this.parentValue.rotation), value); }
		}

		public Vector3 lossyScale
		{
			// Multiplies the local scales axis by axis and ignores rotation, so under a rotated
			// parent it can differ from Unity, which reads lossyScale from the world rotation and
			// scale.
			get
			{
				Vector3 s = this.localScaleValue;
				for (Transform p = this.parentValue; p != null; p = p.parentValue)
				{
					s = new Vector3(s.x * p.localScaleValue.x, s.y * p.localScaleValue.y, s.z * p.localScaleValue.z);
				}
				return s;
			}
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(this.localPositionValue, this.localRotationValue, this.localScaleValue);
				return this.parentValue == null ? local : this.parentValue.localToWorldMatrix * local;
			}
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 scaled = new Vector3(point.x * this.localScaleValue.x, point.y * this.localScaleValue.y, point.z * this.localScaleValue.z);
			Vector3 r = Rotate(this.localRotationValue, scaled);
			Vector3 local = new Vector3(r.x + this.localPositionValue.x, r.y + this.localPositionValue.y, r.z + this.localPositionValue.z);
			return this.parentValue == null ? local : this.parentValue.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = this.parentValue == null ? point : this.parentValue.InverseTransformPoint(point);
			Vector3 d = new Vector3(p.x - this.localPositionValue.x, p.y - this.localPositionValue.y, p.z - this.localPositionValue.z);
			Vector3 r = Rotate(Inverse(this.localRotationValue), d);
			return new Vector3(Div(r.x, this.localScaleValue.x), Div(r.y, this.localScaleValue.y), Div(r.z, this.localScaleValue.z));
		}

		internal override Component CloneFor(GameObject owner)
		{
			return owner.transform;
		}

		private static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		private static Quaternion Mul(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		private static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			if (n == 0f)
			{
				return new Quaternion(0f, 0f, 0f, 1f);
			}
			return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		private static Vector3 Rotate(Quaternion q, Vector3 v)
		{
			Quaternion r = Mul(Mul(q, new Quaternion(v.x, v.y, v.z, 0f)), Inverse(q));
			return new Vector3(r.x, r.y, r.z);
		}
	}
}
