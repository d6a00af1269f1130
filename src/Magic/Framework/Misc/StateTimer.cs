using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Framework.Misc
{
	/// <summary>
	/// Calls bound to a state: each runs once, on the state's first update after its delay
	/// (seconds of real time) has passed. Pending calls are dropped when the state closes.
	/// </summary>
	public class StateTimer
	{
		private class Entry
		{
			public Action Call;
			public double Due;
		}

		private readonly List<Entry> entries = new List<Entry>();

		public void Delayed(Action call, double seconds)
		{
			entries.Add(new Entry { Call = call, Due = Time.realtimeSinceStartup + seconds });
		}

		public void Add(Action call, double seconds) { Delayed(call, seconds); }
		public void Delay(Action call, double seconds) { Delayed(call, seconds); }
		public void Start(Action call, double seconds) { Delayed(call, seconds); }
		public void A(Action call, double seconds) { Delayed(call, seconds); }
		public void Once(Action call, double seconds) { Delayed(call, seconds); }
		public void Schedule(Action call, double seconds) { Delayed(call, seconds); }
		public void CallLater(Action call, double seconds) { Delayed(call, seconds); }

		public void Clear()
		{
			entries.Clear();
		}

		internal void Update()
		{
			double now = Time.realtimeSinceStartup;
			foreach (Entry entry in entries.ToArray())
			{
				if (entry.Due <= now && entries.Remove(entry))
				{
					entry.Call();
				}
			}
		}
	}
}
