/*
 * Orders app tracks by the start time of their activation entry, matched by track id against the
 * non-qualifier entries decoded once when the comparer is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common;

namespace Ghosts
{
	public class TrackStartComparer : IComparer<XmlAppTrack>
	{
		private List<XmlTrackActivatorEntry> _entries;
		
		public TrackStartComparer()
		{
			XmlGameUserConfig userConfig = State.GetState<UserConfigManager>().Config as XmlGameUserConfig;
			this._entries = userConfig.TrackActivation.GetDecoded().Tracks.ToList().FindAll(o => !o.IsQualifier);
		}

		public int Compare(XmlAppTrack x, XmlAppTrack y)
		{
			XmlTrackActivatorEntry entryA = this._entries.Find(o => o.TrackId == x.Id);
			XmlTrackActivatorEntry entryB = this._entries.Find(o => o.TrackId == y.Id);

			// Earlier start times sort first.
			return entryA.StartTime.CompareTo(entryB.StartTime);
		}
	}
}
