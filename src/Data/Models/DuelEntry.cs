using System.Globalization;
using Magic.Game.Common.User;

namespace Data.Models
{
	/// <summary>
	/// One pending duel slot a friend offers: track id, game mode and weather, written as
	/// "track,mode,weather" (numbers).
	/// </summary>
	public class DuelEntry
	{
		public int TrackId;
		public GameMode Mode;
		public Weather Weather;

		public int atl { get { return this.TrackId; } }

		public GameMode atm { get { return this.Mode; } }

		public Weather atM { get { return this.Weather; } }

		public string Serialize()
		{
			return this.TrackId.ToString(CultureInfo.InvariantCulture) + "," + ((int)this.Mode).ToString(CultureInfo.InvariantCulture) + "," + ((int)this.Weather).ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>Reads a "track,mode,weather" record; false (and unchanged) when it is not one.</summary>
		public bool TryParse(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}
			string[] fields = text.Trim('(', ')').Split(',');
			int track, mode, weather;
			if (fields.Length != 3
				|| !int.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out track)
				|| !int.TryParse(fields[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out mode)
				|| !int.TryParse(fields[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out weather))
			{
				return false;
			}
			this.TrackId = track;
			this.Mode = (GameMode)mode;
			this.Weather = (Weather)weather;
			return true;
		}
	}
}
