/*
 * Collects the transforms of the objects that RaceWorldBase.A returns for "EndPosition" with
 * indices 0, 1, 2 and so on, stopping at the first null, and hands them out by index, with null
 * past the end.
 */
namespace Physics
{
	#region using

	using System.Collections.Generic;
	using UnityEngine;

	#endregion

	public class TrackEndpoints
	{
		List<Transform> endPoints = new List<Transform>();

		public TrackEndpoints() : base()
		{
		}

		public Transform GetEndPoint(int c)
		{
			if (c >= endPoints.Count)
			{
				return null;
			}
			return endPoints[c];
		}

		public void LoadEndPoints()
		{
			while (true)
			{
				// Each pass starts from the current count, so a second LoadEndPoints only appends
				// indices that were not found before.
				Transform _obj = FindEndPoint(endPoints.Count);
				if (_obj == null)
				{
					break;
				}
				endPoints.Add(_obj);
			}
		}

		Transform FindEndPoint(int idx)
		{
			GameObject _go = RaceWorldBase.A("EndPosition", idx);
			if (_go == null)
			{
				return null;
			}
			return _go.transform;
		}
	}
}
