using System.Collections.Generic;
using System.Globalization;
using i;
using Magic.Game.Common.User;

namespace Data.Models
{
	/// <summary>
	/// "getuncheckedgames" (validation server): the races of a tournament, or of a qualifying
	/// (track, weather, game mode), that wait to be checked, from ranking position offset on. Every
	/// result is one race "position,nickname,time,gameid,racedata" (racedata last, base64).
	/// </summary>
	public class GetUncheckedGamesCommand : INetworkRequest
	{
		/// <summary>One race to replay and check.</summary>
		public class ValidationJob
		{
			/// <summary>Its position in the ranking.</summary>
			public int Position;

			public string Nickname;

			/// <summary>The final time the server has for it, in milliseconds.</summary>
			public int FinalTime;

			public int GameId;

			/// <summary>The race data (RaceGameData, serialized).</summary>
			public string RaceData;

			/// <summary>Whether the check passed.</summary>
			public bool Valid;

			public int asj { get { return this.Position; } }

			public string asi { get { return this.Nickname; } }

			public int asH { get { return this.FinalTime; } }

			public int asg { get { return this.GameId; } }

			public string asJ { get { return this.RaceData; } }

			public bool asK { get { return this.Valid; } set { this.Valid = value; } }
		}

		public List<ValidationJob> Jobs = new List<ValidationJob>();

		public GetUncheckedGamesCommand(State state, int tournamentId, int maxRanking, int offset, int maxGames, int withRaceData) : base(state, "getuncheckedgames")
		{
			this.AddParameter("tournamentid", tournamentId);
			this.AddCommon(maxRanking, offset, maxGames, withRaceData);
		}

		public GetUncheckedGamesCommand(State state, int trackId, int weather, int maxRanking, int offset, int maxGames, int withRaceData, GameMode gameMode) : base(state, "getuncheckedgames")
		{
			this.AddParameter("trackid", trackId);
			this.AddParameter("weather", weather);
			this.AddParameter("gamemode", (int)gameMode);
			this.AddCommon(maxRanking, offset, maxGames, withRaceData);
		}

		private void AddCommon(int maxRanking, int offset, int maxGames, int withRaceData)
		{
			this.AddParameter("maxranking", maxRanking);
			this.AddParameter("offset", offset);
			this.AddParameter("maxgames", maxGames);
			this.AddParameter("racedata", withRaceData);
		}

		public List<ValidationJob> asG
		{
			get { return this.Jobs; }
		}

		public override bool ReadResponse()
		{
			this.Jobs = new List<ValidationJob>();
			if (this.HasError())
			{
				return false;
			}
			for (int index = 0; index < this.ResultCount(); index++)
			{
				string record;
				this.ReadResult(index, out record);
				string[] fields = (record ?? string.Empty).Split(new char[] { ',' }, 5);
				if (fields.Length < 5)
				{
					continue;
				}
				ValidationJob job = new ValidationJob();
				int.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out job.Position);
				job.Nickname = fields[1];
				int.TryParse(fields[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out job.FinalTime);
				int.TryParse(fields[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out job.GameId);
				job.RaceData = fields[4];
				this.Jobs.Add(job);
			}
			return true;
		}
	}
}
