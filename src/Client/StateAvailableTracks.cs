using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common.User;

namespace Client
{
	/// <summary>
	/// The tracks the race calendar (the server's track activation kept in the user config) makes
	/// available now.
	/// </summary>
	public class StateAvailableTracks : State
	{
		private IEnumerable<XmlTrackActivatorEntry> Entries
		{
			get
			{
				XmlTrackActivatorContainer container = State.Get<UserConfigManager>().Config.ServerTrackActivation;
				XmlTrackActivator calendar = container != null ? container.GetDecoded() : null;
				return calendar != null && calendar.Tracks != null ? calendar.Tracks : new XmlTrackActivatorEntry[0];
			}
		}

		/// <summary>Ids of the tracks whose enabled (non-qualifier) entry has started.</summary>
		public List<int> GetUnlocked()
		{
			DateTime now = DateTime.UtcNow;
			return this.Entries.Where(e => e.IsEnabled && !e.IsQualifier && e.StartDateUtc <= now).Select(e => e.TrackId).Distinct().ToList();
		}

		/// <summary>True when an enabled entry of the track runs now.</summary>
		public bool IsActive(string track)
		{
			DateTime now = DateTime.UtcNow;
			return this.Entries.Any(e => e.IsEnabled && e.Track == track && e.StartDateUtc <= now && now < e.EndDateUtc);
		}
	}
}
