/*
 * Orders shop articles so weatherman articles, as the economy manager identifies them, go after
 * all others. Among themselves they sort by the start time of the track named in their "track"
 * parameter. The constructor decodes the track activation list once and keeps only entries that
 * are not qualifiers, and every comparison looks tracks up in that snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common;

namespace Ghosts
{
	public class ShopArticleComparer : IComparer<XmlShopArticle>
	{
		private List<XmlTrackActivatorEntry> _entries;
		private EconomyManager _economy;
		
		public ShopArticleComparer()
		{
			XmlGameUserConfig userConfig = State.GetState<UserConfigManager>().Config as XmlGameUserConfig;
			this._entries = userConfig.TrackActivation.GetDecoded().Tracks.ToList().FindAll(o => !o.IsQualifier);
			this._economy = State.GetState<EconomyManager>();
		}

		public int Compare(XmlShopArticle x, XmlShopArticle y)
		{
			bool weatherX = this._economy.IsWeathermanArticle((XmlInAppArticle)x.Item);
			bool weatherY = this._economy.IsWeathermanArticle((XmlInAppArticle)y.Item);
			if (weatherX && weatherY)
			{
				string trackA = x.Item.Parameters["track"];
				string trackB = y.Item.Parameters["track"];

				// Track names match ignoring case under the current culture, so "Alpine" and
				// "alpine" find the same entry.
				XmlTrackActivatorEntry entryA = this._entries.Find(o => o.TrackName.Equals(trackA, StringComparison.CurrentCultureIgnoreCase));
				XmlTrackActivatorEntry entryB = this._entries.Find(o => o.TrackName.Equals(trackB, StringComparison.CurrentCultureIgnoreCase));

				return entryA.StartTime.CompareTo(entryB.StartTime);
			}
			// Weatherman articles sort after other articles, as the catalogs list them; two other
			// articles compare equal.
			return weatherX == weatherY ? 0 : (weatherX ? 1 : -1);
		}
	}
}
