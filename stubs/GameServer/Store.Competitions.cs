// Stands in for the game's server: the tournaments of a race calendar and the results of other players it holds from the start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

internal sealed partial class Store
{
	/// <summary>
	/// Takes the tournaments of a race calendar (--tournaments FILE, the calendar's XML: each entry that
	/// is not a qualifier, with its id, track, race class, weather and dates) and the results of other
	/// players (--results FILE, a line each: "nick,location,ranking,time ms", the ranking "t:id" for a
	/// tournament or "q:track:weather:mode" for a qualifying).
	/// </summary>
	private void Seed()
	{
		if (this.settings.TournamentsFile != null)
		{
			foreach (XElement entry in XDocument.Load(this.settings.TournamentsFile).Descendants("XmlTrackActivatorEntry"))
			{
				if ((string)entry.Element("IsQualifier") == "true")
				{
					continue;
				}
				Tournament t = new Tournament { Id = (int)entry.Element("Id"), Track = (int)entry.Element("TrackId"), Mode = (int)entry.Element("RaceClass"), Weather = (int)entry.Element("WeatherId"), Start = (long)entry.Element("StartTime"), End = (long)entry.Element("EndTime") };
				this.tournaments[t.Id] = t;
			}
		}
		if (this.settings.ResultsFile != null)
		{
			foreach (string line in File.ReadAllLines(this.settings.ResultsFile).Where(l => l.Trim().Length > 0 && !l.StartsWith("#", StringComparison.Ordinal)))
			{
				string[] parts = line.Split(',');
				Player player = this.Find(parts[0].Trim());
				if (player == null)
				{
					player = new Player { Id = ++this.nextId, Nick = parts[0].Trim(), Password = Guid.NewGuid().ToString("N"), Location = int.Parse(parts[1], CultureInfo.InvariantCulture), LocationSet = true };
					this.players.Add(player);
				}
				this.Submit(parts[2].Trim(), player, int.Parse(parts[3], CultureInfo.InvariantCulture), string.Empty);
			}
		}
	}
}
