// Stand-in for the Unity engine: the axis-aligned bounding box value type.
namespace UnityEngine
{
	public struct Bounds
	{
		private Vector3 m_Center;
		private Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			m_Center = center;
			m_Extents = size * 0.5f;
		}

		public Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public Vector3 size
		{
			get { return m_Extents * 2f; }
			set { m_Extents = value * 0.5f; }
		}

		private Vector3 Min
		{
			get { return m_Center - m_Extents; }
		}

		private Vector3 Max
		{
			get { return m_Center + m_Extents; }
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			m_Extents = (max - min) * 0.5f;
			m_Center = min + m_Extents;
		}

		// Grows the box to take in point.
		public void Encapsulate(Vector3 point)
		{
			Vector3 min = Min;
			Vector3 max = Max;
			SetMinMax(
				new Vector3(System.Math.Min(min.x, point.x), System.Math.Min(min.y, point.y), System.Math.Min(min.z, point.z)),
				new Vector3(System.Math.Max(max.x, point.x), System.Math.Max(max.y, point.y), System.Math.Max(max.z, point.z)));
		}

		// Grows the box to take in bounds.
		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.Min);
			Encapsulate(bounds.Max);
		}

		// The squared distance from point to the nearest point of the box (0 inside).
		public float SqrDistance(Vector3 point)
		{
			Vector3 min = Min;
			Vector3 max = Max;
			float dx = System.Math.Max(System.Math.Max(min.x - point.x, 0f), point.x - max.x);
			float dy = System.Math.Max(System.Math.Max(min.y - point.y, 0f), point.y - max.y);
			float dz = System.Math.Max(System.Math.Max(min.z - point.z, 0f), point.z - max.z);
			return dx * dx + dy * dy + dz * dz;
		}
	}
}
