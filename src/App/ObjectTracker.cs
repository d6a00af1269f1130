using System;
using System.Collections.Generic;

namespace App
{
	/// <summary>
	/// Counts the live engine objects per type, so that a later snapshot can be compared with an
	/// earlier one (objects left behind by a screen).
	/// </summary>
	public class ObjectTracker
	{
		/// <summary>Which objects a snapshot counts; null counts all.</summary>
		public delegate bool FG(UnityEngine.Object obj);

		/// <summary>Object count per type name at the last snapshot.</summary>
		public Dictionary<string, int> Snapshot = new Dictionary<string, int>();

		/// <summary>Takes a snapshot of the objects the filter accepts.</summary>
		public void A(FG filter)
		{
			Dictionary<string, int> counts = new Dictionary<string, int>();
			foreach (UnityEngine.Object obj in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.Object)))
			{
				if (filter != null && !filter(obj))
				{
					continue;
				}
				string name = obj.GetType().Name;
				int count;
				counts.TryGetValue(name, out count);
				counts[name] = count + 1;
			}
			Snapshot = counts;
		}
	}
}
