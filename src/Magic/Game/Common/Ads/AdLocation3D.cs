using System.Collections.Generic;
using UnityEngine;

namespace Magic.Game.Common.Ads
{
	/// <summary>
	/// An ad board in the 3D scene. Its watchdogs report when their renderers come into or leave
	/// the camera's view; the board counts as visible while any of them is in view.
	/// </summary>
	[ObfuscatorSkipMonoBehaviour]
	public class AdLocation3D : MonoBehaviour
	{
		private readonly List<Ad3DVisibilityWatchdog> watchdogs = new List<Ad3DVisibilityWatchdog>();
		private int visibleCount;

		public bool IsVisible
		{
			get { return visibleCount > 0; }
		}

		public void Awake()
		{
			foreach (Ad3DVisibilityWatchdog watchdog in GetComponentsInChildren<Ad3DVisibilityWatchdog>(true))
			{
				if (watchdog.AdLocation == this)
				{
					watchdogs.Add(watchdog);
				}
			}
		}

		/// <summary>
		/// A watchdog's renderer came into view.
		/// </summary>
		public void A()
		{
			visibleCount++;
		}

		/// <summary>
		/// A watchdog's renderer left the view.
		/// </summary>
		public void a()
		{
			if (visibleCount > 0)
			{
				visibleCount--;
			}
		}

		/// <summary>
		/// A watchdog is destroyed and stops reporting to this board.
		/// </summary>
		public void a(Ad3DVisibilityWatchdog watchdog)
		{
			watchdogs.Remove(watchdog);
			if (watchdogs.Count == 0)
			{
				visibleCount = 0;
			}
		}
	}
}
