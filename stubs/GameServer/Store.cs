// Stands in for the game's server: what it keeps in memory (players, installations, inventories, rankings, tournaments, duels) and each command's rule.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>The client's error codes (i.INetworkRequest.ErrorCodes).</summary>
internal static class Codes
{
	public const int Ok = 0, Unknown = 1, InvalidVersion = 2, InvalidCredit = 3, GroupExists = 4, DuelMaxChallenges = 5, DuelMultipleAccept = 6, TournamentOver = 8;
}

internal sealed class Settings
{
	public int Port = 7777;
	public string Country = "DE";
	public string ServerId = "1";
	/// <summary>When set, a log-in with another version hash is refused (ERROR_INVALIDVERSION).</summary>
	public string Version;
	/// <summary>The "agb" flag sent with each log-in (terms changed).</summary>
	public bool TermsUpdate;
	/// <summary>The folder whose files the update server's side serves (--files; none: only empty live-asset archives).</summary>
	public string Files;
	/// <summary>The account of the race validation, "NICK:PASSWORD".</summary>
	public string Admin;
	/// <summary>The signed calendar text getcompetitioncalendar passes on (none: only the time).</summary>
	public string Calendar;
	/// <summary>The signed achievement set-up text getachievementconfig passes on (none: empty).</summary>
	public string AchievementConfig;
	/// <summary>The race calendar (XML) whose tournaments the server holds, and a file of other players' results.</summary>
	public string TournamentsFile, ResultsFile;
	public int MaxChallenges = 3;
	public int CreditSeconds = 3600;
	public int TournamentDays = 7;
	public int DuelStake = 10;
	/// <summary>Public duel pools and the friend-duel fallback slots: track id and track name.</summary>
	public List<KeyValuePair<int, string>> DuelTracks = new List<KeyValuePair<int, string>>();
	/// <summary>The game mode of each duel track (same order).</summary>
	public List<int> DuelModes = new List<int>();
	/// <summary>The admin change ("key,qty,...") each inventory starts with as pending (none: empty).</summary>
	public string InventoryModification = string.Empty;
	/// <summary>Special offers: "title,startMs,endMs,priority" each.</summary>
	public List<string> Offers = new List<string>();
}

internal sealed class Session
{
	public Player Player;
	public string Edition = string.Empty;
}

/// <summary>One command of a batch: its parameters in, its error and results out.</summary>
internal sealed class Call
{
	public Session Session;
	public Dictionary<string, string> Params = new Dictionary<string, string>();
	public List<string> Results = new List<string>();
	public Dictionary<string, string> Named = new Dictionary<string, string>();
	public int Error;
	public string Message = string.Empty;

	public Player Player { get { return this.Session.Player; } }

	public bool Has(string name) { return this.Params.ContainsKey(name); }

	public string Str(string name)
	{
		string value;
		return this.Params.TryGetValue(name, out value) && value != null ? value : string.Empty;
	}

	public int Int(string name)
	{
		int value;
		int.TryParse(this.Str(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		return value;
	}

	public long Long(string name)
	{
		long value;
		long.TryParse(this.Str(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
		return value;
	}

	public bool Flag(string name) { return this.Str(name) == "1"; }

	public void Add(params object[] values)
	{
		foreach (object value in values)
		{
			this.Results.Add(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
	}

	public void Fail(int code, string message)
	{
		this.Error = code;
		this.Message = message;
	}
}

internal sealed class Player
{
	public int Id;
	public string Nick, Password, FbId = string.Empty, FbName = string.Empty, Edition = string.Empty;
	public Dictionary<string, string> Account = new Dictionary<string, string>();
	public int Location, DuelPoints, DuelWins, DuelLosses;
	/// <summary>The level the game last synced (xpsync); a player starts at level 1.</summary>
	public int Level = 1;
	public bool LocationSet;
	public Dictionary<string, string> Properties = new Dictionary<string, string>();
	public HashSet<string> Friends = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
	public Dictionary<int, int> Achievements = new Dictionary<int, int>();
	/// <summary>The ranking the player last asked about (a race sent with no credit counts there).</summary>
	public string LastContext;
	public DuelOffer Offer;
}

internal sealed class Result
{
	public Player Player;
	public int Time, GameId;
	public string Race = string.Empty, Comment = string.Empty;
	public long At;
	public bool Checked, Disqualified;
}

internal sealed class Tournament
{
	public int Id, Track, Mode, Weather;
	public long Start, End;
	public Player Owner;
	public string Properties = string.Empty;
}

internal sealed class FriendDuel
{
	public const int Created = 0, Waiting = 1, Accepted = 2, Finished = 3, Declined = 4;
	public int Id, Track, Mode, Weather, State, ChallengerTime, ChallengedTime;
	public Player Challenger, Challenged, Winner;
	public string ChallengerRace = string.Empty, ChallengedRace = string.Empty;
	public long Since;
	/// <summary>The challenger has fetched the settled duel (its replay).</summary>
	public bool Fetched;
}

internal sealed class DuelOffer
{
	public string Key;
	public int Pool, Track, Mode, Weather, Stake;
	public string Name;
	public Result Opponent;
}

internal sealed partial class Store
{
	private readonly Settings settings;
	private readonly List<Player> players = new List<Player>();
	private readonly Dictionary<string, Dictionary<string, string>> installations = new Dictionary<string, Dictionary<string, string>>();
	private readonly List<string> stats = new List<string>();
	private readonly Dictionary<string, List<Result>> rankings = new Dictionary<string, List<Result>>();
	private readonly Dictionary<int, KeyValuePair<Player, string>> credits = new Dictionary<int, KeyValuePair<Player, string>>();
	private readonly Dictionary<int, long> creditExpiry = new Dictionary<int, long>();
	private readonly Dictionary<int, Tournament> tournaments = new Dictionary<int, Tournament>();
	private readonly Dictionary<int, Tournament> privates = new Dictionary<int, Tournament>();
	private readonly Dictionary<string, int> groups = new Dictionary<string, int>();
	private readonly List<FriendDuel> duels = new List<FriendDuel>();
	private readonly Dictionary<int, List<Result>> poolRaces = new Dictionary<int, List<Result>>();
	private int nextId = 1000;

	public Store(Settings settings)
	{
		this.settings = settings;
		this.Seed();
	}

	public static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + Store.ClockOffset; } }

	private static long Day { get { return 86400000L; } }

	private static string B64(string text) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty)); }

	private Player Find(string nick)
	{
		return this.players.FirstOrDefault(p => string.Equals(p.Nick, nick, StringComparison.OrdinalIgnoreCase));
	}

	// ---- session ---------------------------------------------------------------------------------

	/// <summary>The player a log-in names: nick and password, or the social id alone.</summary>
	public Player Login(string nick, string password, string socialId, string version, out int code, out string message)
	{
		code = Codes.Ok;
		message = string.Empty;
		if (!string.IsNullOrEmpty(this.settings.Version) && version != this.settings.Version)
		{
			code = Codes.InvalidVersion;
			message = "invalid version";
			return null;
		}
		Player player = string.IsNullOrEmpty(password) && !string.IsNullOrEmpty(socialId)
			? this.players.FirstOrDefault(p => p.FbId == socialId)
			: this.players.FirstOrDefault(p => !string.IsNullOrEmpty(password) && string.Equals(p.Nick, nick, StringComparison.OrdinalIgnoreCase) && p.Password == password);
		if (player == null)
		{
			code = Codes.Unknown;
			message = "wrong nickname or password";
		}
		return player;
	}

	public void Register(Call c)
	{
		string nick = c.Str("nickname");
		if (nick.Length == 0 || nick.IndexOfAny(new[] { ',', ';', '(', ')' }) >= 0)
		{
			c.Fail(Codes.Unknown, "invalid nickname");
			return;
		}
		if (this.Find(nick) != null)
		{
			c.Fail(Codes.Unknown, "nickname taken");
			return;
		}
		Player player = new Player { Id = ++this.nextId, Nick = nick, Password = c.Str("password"), FbId = c.Str("fbid"), Edition = c.Str("edition") };
		this.SetAccount(player, c);
		player.LocationSet = c.Has("location");
		this.players.Add(player);
	}

	public void UpdatePlayer(Call c)
	{
		if (c.Str("password").Length > 0)
		{
			c.Player.Password = c.Str("password");
		}
		this.SetAccount(c.Player, c);
	}

	private void SetAccount(Player player, Call c)
	{
		foreach (KeyValuePair<string, string> pair in c.Params)
		{
			if (pair.Key != "password" && pair.Key != "nickname")
			{
				player.Account[pair.Key] = pair.Value;
			}
		}
		if (c.Has("location"))
		{
			player.Location = c.Int("location");
		}
	}

	public void PlayerData(Call c)
	{
		foreach (string name in new[] { "name", "surname", "email", "gender", "day", "month", "year", "street", "streetnr", "city", "postcode", "answerboxbits" })
		{
			string value;
			c.Named[name] = c.Player.Account.TryGetValue(name, out value) ? value : string.Empty;
		}
		c.Named["location"] = c.Player.Location.ToString(CultureInfo.InvariantCulture);
	}

	public void Edition(Call c)
	{
		c.Session.Edition = c.Str("edition");
		if (c.Player != null)
		{
			c.Player.Edition = c.Session.Edition;
		}
	}

	public void CreateNickname(Call c)
	{
		int number = this.players.Count + 1;
		while (this.Find("Player" + number) != null)
		{
			number++;
		}
		c.Add("Player" + number);
	}

	public void PlayersByFbId(Call c)
	{
		foreach (Player player in this.players.Where(p => p.FbId.Length > 0 && p.FbId == c.Str("fbid")))
		{
			c.Add(player.Nick);
		}
	}

	public void FacebookConnect(Call c)
	{
		c.Player.FbId = c.Str("fbid");
		c.Player.FbName = c.Str("fbname");
	}

	// ---- profile ---------------------------------------------------------------------------------

	/// <summary>The location the server keeps; the first one sent is kept when none is.</summary>
	public void PlayerLocation(Call c)
	{
		if (!c.Player.LocationSet)
		{
			c.Player.Location = c.Int("location");
			c.Player.LocationSet = true;
		}
		c.Add(c.Player.Location);
	}

	public void SetLocation(Call c)
	{
		c.Player.Location = c.Int("location");
		c.Player.LocationSet = true;
	}

	public void SetProperty(Call c)
	{
		if (c.Str("property").Length == 0)
		{
			c.Fail(Codes.Unknown, "no property");
			return;
		}
		c.Player.Properties[c.Str("property")] = c.Str("value");
	}

	public void GetProperties(Call c)
	{
		foreach (KeyValuePair<string, string> pair in c.Player.Properties)
		{
			c.Named[pair.Key] = pair.Value;
		}
	}

	public void XpSync(Call c) { c.Player.Level = c.Int("level"); }

	/// <summary>"(id,value)" pairs add to the player's achievement totals.</summary>
	public void SendAchievements(Call c)
	{
		foreach (Match match in Regex.Matches(c.Str("achievements"), @"\((-?\d+),(-?\d+)\)"))
		{
			int id = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
			int value;
			c.Player.Achievements.TryGetValue(id, out value);
			c.Player.Achievements[id] = value + int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
		}
		Console.WriteLine("achievements " + c.Player.Nick + ": " + string.Join(",", c.Player.Achievements.Select(a => a.Key + "=" + a.Value)));
	}

	// ---- device and shop (sessionless) -------------------------------------------------------------

	public void Country(Call c) { c.Add(this.settings.Country); }

	public void ServerTime(Call c) { c.Add(Store.Now); }

	/// <summary>The server time and the signed calendar given with --calendar; without one the calendar is empty.</summary>
	public void Calendar(Call c)
	{
		c.Add(Store.Now);
		c.Add(this.settings.Calendar ?? string.Empty);
	}

	public void AchievementConfig(Call c) { c.Add(this.settings.AchievementConfig ?? string.Empty); }

	public void RegisterDevice(Call c)
	{
		if (c.Str("installationid").Length == 0)
		{
			c.Fail(Codes.Unknown, "no installation id");
			return;
		}
		this.installations[c.Str("installationid")] = new Dictionary<string, string>(c.Params);
	}

	public void Stats(Call c)
	{
		this.stats.Add(c.Str("edition") + ":" + c.Str("data"));
		Console.WriteLine("stats " + c.Str("edition") + ": " + c.Str("data"));
	}

	/// <summary>Answers the error code it is asked for (default ERROR_UNKNOWN).</summary>
	public void ErrorProducer(Call c)
	{
		c.Fail(c.Has("errorcode") ? c.Int("errorcode") : Codes.Unknown, "error produced on request");
	}

	// ---- rankings --------------------------------------------------------------------------------

	/// <summary>The ranking a command names: a tournament ("t:id"), a private one ("p:id") or a qualifying ("q:track:weather:mode").</summary>
	private string Context(Call c, bool running)
	{
		if (!c.Has("tournamentid"))
		{
			return "q:" + c.Int("trackid") + ":" + c.Int("weather") + ":" + c.Int("gamemode");
		}
		bool isPrivate = c.Flag("private");
		return this.TournamentKey(c, c.Int("tournamentid"), isPrivate, running);
	}

	private string TournamentKey(Call c, int id, bool isPrivate, bool running)
	{
		Tournament tournament;
		if (!(isPrivate ? this.privates : this.tournaments).TryGetValue(id, out tournament))
		{
			c.Fail(Codes.Unknown, "unknown tournament");
			return null;
		}
		if (running && tournament.End <= Store.Now)
		{
			c.Fail(Codes.TournamentOver, "tournament over");
			return null;
		}
		return (isPrivate ? "p:" : "t:") + id;
	}

	/// <summary>The valid results of a ranking, fastest first.</summary>
	private List<Result> Ranking(string key)
	{
		List<Result> list;
		if (key == null || !this.rankings.TryGetValue(key, out list))
		{
			return new List<Result>();
		}
		return list.Where(r => !r.Disqualified).OrderBy(r => r.Time).ThenBy(r => r.At).ToList();
	}

	/// <summary>"(installationid,edition,nickname,location,servertime,base64text,time,rank)"</summary>
	private static string Record(Player player, long at, string comment, int time, int rank)
	{
		return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2},{3},{4},{5},{6},{7})", player.Id, player.Edition, player.Nick, player.Location, at, Store.B64(comment), time, rank);
	}

	private static string Record(List<Result> ranking, Result result)
	{
		return result == null ? string.Empty : Store.Record(result.Player, result.At, result.Comment, result.Time, ranking.IndexOf(result) + 1);
	}

	private static string Records(List<Result> ranking, IEnumerable<Result> results)
	{
		return string.Join(";", results.Select(r => Store.Record(ranking, r)));
	}

	private static Result Own(List<Result> ranking, Player player)
	{
		return ranking.FirstOrDefault(r => r.Player == player);
	}

	/// <summary>The player's record and best race, before a race; remembers the ranking for a race sent with no credit.</summary>
	public void Scores(Call c)
	{
		string key = this.Context(c, true);
		if (key == null)
		{
			return;
		}
		c.Player.LastContext = key;
		List<Result> ranking = this.Ranking(key);
		Result own = Store.Own(ranking, c.Player);
		c.Add(Store.Record(ranking, own), own == null ? string.Empty : own.Race);
		// and the credit the new game races on
		this.Credits(c);
	}

	/// <summary>A new credit for one race in a ranking, and how many seconds it stays valid.</summary>
	public void Credits(Call c)
	{
		string key = this.Context(c, true);
		if (key == null)
		{
			return;
		}
		int credit = ++this.nextId;
		this.credits[credit] = new KeyValuePair<Player, string>(c.Player, key);
		this.creditExpiry[credit] = Store.Now + this.settings.CreditSeconds * 1000L;
		c.Player.LastContext = key;
		c.Add(credit, this.settings.CreditSeconds);
	}

	/// <summary>Enters a race in the ranking its credit was issued for (a private one by tournament id); the best time per player stays.</summary>
	public void SendResult(Call c, bool isPrivate)
	{
		string key;
		KeyValuePair<Player, string> credit;
		int id = c.Int("credit");
		if (isPrivate)
		{
			key = this.TournamentKey(c, c.Int("tournamentid"), true, true);
		}
		else if (this.credits.TryGetValue(id, out credit) && credit.Key == c.Player && this.creditExpiry[id] > Store.Now)
		{
			key = credit.Value;
		}
		else if (id == 0 && c.Player.LastContext != null)
		{
			key = c.Player.LastContext;
		}
		else
		{
			c.Fail(Codes.InvalidCredit, "invalid credit");
			return;
		}
		if (key == null)
		{
			return;
		}
		if (key.StartsWith("t:", StringComparison.Ordinal) && this.TournamentKey(c, int.Parse(key.Substring(2), CultureInfo.InvariantCulture), false, true) == null)
		{
			return;
		}
		this.credits.Remove(id);
		bool best = this.Submit(key, c.Player, c.Int("time"), c.Str("race"));
		List<string> ids = new List<string>();
		List<string> messages = new List<string>();
		string[] parts = key.Split(':');
		if (parts[0] == "q")
		{
			// The tournament the qualifying is for: the track's next one not over yet.
			int track = int.Parse(parts[1], CultureInfo.InvariantCulture), mode = int.Parse(parts[3], CultureInfo.InvariantCulture);
			Tournament tournament = this.tournaments.Values.Where(t => t.Track == track && t.Mode == mode && t.End > Store.Now).OrderBy(t => t.Start).FirstOrDefault();
			if (tournament != null && tournament.Weather.ToString(CultureInfo.InvariantCulture) == parts[2])
			{
				ids.Add(tournament.Id.ToString(CultureInfo.InvariantCulture));
				messages.Add("Qualified for tournament " + tournament.Id);
			}
		}
		c.Add(string.Empty, best ? "New best time " + Store.FormatTime(c.Int("time")) : string.Empty, string.Join(";", ids), string.Join(";", messages), string.Empty);
	}

	private static string FormatTime(int ms)
	{
		return string.Format(CultureInfo.InvariantCulture, "{0}:{1:00}.{2:000}", ms / 60000, ms / 1000 % 60, ms % 1000);
	}

	private bool Submit(string key, Player player, int time, string race)
	{
		List<Result> list;
		if (!this.rankings.TryGetValue(key, out list))
		{
			list = this.rankings[key] = new List<Result>();
		}
		Result result = list.FirstOrDefault(r => r.Player == player);
		if (result != null && !result.Disqualified && result.Time <= time)
		{
			return false;
		}
		if (result == null)
		{
			list.Add(result = new Result { Player = player });
		}
		result.Time = time;
		result.Race = race;
		result.At = Store.Now;
		result.GameId = ++this.nextId;
		result.Checked = result.Disqualified = false;
		result.Comment = string.Empty;
		return true;
	}

	/// <summary>Top count of a ranking (result 0: the player's nation when kind is 1, else all; result 1: all).</summary>
	public void TournamentInfo(Call c)
	{
		string key = this.Context(c, false);
		if (key == null)
		{
			return;
		}
		List<Result> ranking = this.Ranking(key);
		int count = Math.Max(1, c.Int("count"));
		IEnumerable<Result> local = c.Int("kind") == 1 ? ranking.Where(r => r.Player.Location == c.Player.Location) : ranking;
		c.Add(Store.Records(ranking, local.Take(count)), Store.Records(ranking, ranking.Take(count)));
	}

	public void PrivateRanking(Call c)
	{
		string key = this.TournamentKey(c, c.Int("tournamentid"), true, false);
		if (key != null)
		{
			List<Result> ranking = this.Ranking(key);
			c.Add(Store.Records(ranking, ranking.Take(Math.Max(1, c.Int("count")))));
		}
	}

	/// <summary>The ranking among the players with the given social ids.</summary>
	public void FbRanking(Call c)
	{
		string key = this.Context(c, false);
		if (key != null)
		{
			HashSet<string> ids = new HashSet<string>(c.Str("socialids").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
			List<Result> ranking = this.Ranking(key);
			c.Add(Store.Records(ranking, ranking.Where(r => ids.Contains(r.Player.FbId))));
		}
	}

	/// <summary>One ghost by mode: BEST, NEXT (the one just ahead), NAME, OWN, RANK (param), TIME (nearest to param ms).</summary>
	public void Ghost(Call c)
	{
		string key = this.Context(c, false);
		if (key == null)
		{
			return;
		}
		List<Result> ranking = this.Ranking(key);
		Result own = Store.Own(ranking, c.Player);
		string param = c.Str("param");
		int number;
		int.TryParse(param, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
		Result ghost = null;
		switch (c.Str("mode"))
		{
		case "BEST":
			ghost = ranking.FirstOrDefault();
			break;
		case "NEXT":
			ghost = own == null ? ranking.LastOrDefault() : ranking[Math.Max(0, ranking.IndexOf(own) - 1)];
			break;
		case "NAME":
			ghost = ranking.FirstOrDefault(r => string.Equals(r.Player.Nick, param, StringComparison.OrdinalIgnoreCase));
			break;
		case "OWN":
			ghost = own;
			break;
		case "RANK":
			ghost = number >= 1 && number <= ranking.Count ? ranking[number - 1] : ranking.LastOrDefault();
			break;
		case "TIME":
			ghost = ranking.OrderBy(r => Math.Abs((long)r.Time - number)).FirstOrDefault();
			break;
		}
		c.Add(Store.Record(ranking, own), Store.Record(ranking, ghost), ghost == null ? string.Empty : ghost.Race);
	}

	/// <summary>Up to count ghosts ranked between high and low (the player's own left out).</summary>
	public void GhostRange(Call c)
	{
		string key = this.Context(c, false);
		if (key == null)
		{
			return;
		}
		List<Result> ranking = this.Ranking(key);
		int from = Math.Max(1, Math.Min(c.Int("high"), c.Int("low")));
		int to = Math.Max(c.Int("high"), c.Int("low"));
		c.Add(Store.Record(ranking, Store.Own(ranking, c.Player)));
		foreach (Result ghost in ranking.Where((r, i) => i + 1 >= from && i + 1 <= to && r.Player != c.Player).Take(c.Int("count")))
		{
			c.Add(Store.Record(ranking, ghost), ghost.Race);
		}
	}

	/// <summary>Races waiting to be checked: "position,nickname,time,gameid,racedata".</summary>
	public void UncheckedGames(Call c)
	{
		string key = this.Context(c, false);
		if (key == null)
		{
			return;
		}
		List<Result> ranking = this.Ranking(key);
		int max = c.Int("maxranking") > 0 ? c.Int("maxranking") : ranking.Count;
		foreach (Result result in ranking.Take(max).Where(r => !r.Checked).Skip(c.Int("offset")).Take(c.Int("maxgames") > 0 ? c.Int("maxgames") : int.MaxValue))
		{
			c.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", ranking.IndexOf(result) + 1, result.Player.Nick, result.Time, result.GameId, c.Flag("racedata") ? result.Race : string.Empty));
		}
	}

	/// <summary>The verdict on one race: checked, with a comment; rank -1 takes it out of the ranking.</summary>
	public void SetCheckedGame(Call c)
	{
		string key = this.Context(c, false);
		List<Result> list;
		Result result = key != null && this.rankings.TryGetValue(key, out list) ? list.FirstOrDefault(r => r.GameId == c.Int("gameid") && string.Equals(r.Player.Nick, c.Str("nickname"), StringComparison.OrdinalIgnoreCase)) : null;
		if (result == null)
		{
			if (c.Error == Codes.Ok)
			{
				c.Fail(Codes.Unknown, "unknown game");
			}
			return;
		}
		result.Checked = true;
		result.Disqualified = c.Int("rank") == -1;
		result.Comment = c.Str("comment");
		Console.WriteLine("checked game " + result.GameId + " of " + result.Player.Nick + ": rank " + c.Int("rank"));
	}

	// ---- tournaments -----------------------------------------------------------------------------

	/// <summary>The tournament of a track and game mode running now: a held one (of the calendar), else one of the current period (periods of TournamentDays from 1970) whose weather turns with track and period.</summary>
	private Tournament CurrentTournament(int track, int mode, bool create)
	{
		long period = this.settings.TournamentDays * Store.Day;
		long start = Store.Now / period * period;
		Tournament tournament = this.tournaments.Values.FirstOrDefault(t => t.Track == track && t.Mode == mode && t.Start <= Store.Now && Store.Now < t.End);
		if (tournament == null && create)
		{
			tournament = new Tournament { Id = ++this.nextId, Track = track, Mode = mode, Weather = Store.GameWeather(track + start / period), Start = start, End = start + period };
			this.tournaments[tournament.Id] = tournament;
		}
		return tournament;
	}

	public void TournamentOf(Call c)
	{
		Tournament t = this.CurrentTournament(c.Int("trackid"), c.Int("gamemode"), true);
		c.Named["id"] = t.Id.ToString(CultureInfo.InvariantCulture);
		c.Named["status"] = t.Start > Store.Now ? "1" : "0";
		c.Named["daypassed"] = Store.Now - t.Start >= Store.Day ? "1" : "0";
		c.Named["startdate"] = t.Start.ToString(CultureInfo.InvariantCulture);
		c.Named["weather"] = t.Weather.ToString(CultureInfo.InvariantCulture);
		c.Named["track"] = t.Track.ToString(CultureInfo.InvariantCulture);
		c.Named["message"] = string.Empty;
	}

	/// <summary>The running tournaments, one a result: "id,track,mode,weather,start,end".</summary>
	public void TournamentData(Call c)
	{
		foreach (Tournament t in this.tournaments.Values.Where(t => t.End > Store.Now).OrderBy(t => t.Id))
		{
			c.Add(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}", t.Id, t.Track, t.Mode, t.Weather, t.Start, t.End));
		}
	}

	/// <summary>Per tournament the player is in or qualified for: place, best time, qualified, auto entry (a qualified player is entered), running (protobuf, Base64).</summary>
	public void CompetitionRanks(Call c)
	{
		foreach (Tournament t in this.tournaments.Values)
		{
			List<Result> ranking = this.Ranking("t:" + t.Id);
			Result own = Store.Own(ranking, c.Player);
			bool qualified = Store.Own(this.Ranking("q:" + t.Track + ":" + t.Weather + ":" + t.Mode), c.Player) != null;
			if (own == null && !qualified)
			{
				continue;
			}
			List<byte> proto = new List<byte>();
			Store.Varint(proto, 1, own == null ? 0 : ranking.IndexOf(own) + 1);
			Store.Varint(proto, 2, own == null ? 0 : own.Time);
			Store.Varint(proto, 3, qualified ? 1 : 0);
			Store.Varint(proto, 4, qualified ? 1 : 0);
			Store.Varint(proto, 5, t.End > Store.Now ? 1 : 0);
			c.Named[t.Id.ToString(CultureInfo.InvariantCulture)] = Convert.ToBase64String(proto.ToArray());
		}
	}

	private static void Varint(List<byte> buffer, int field, long value)
	{
		buffer.Add((byte)(field << 3));
		ulong rest = (ulong)value;
		do
		{
			byte b = (byte)(rest & 0x7F);
			rest >>= 7;
			buffer.Add(rest != 0 ? (byte)(b | 0x80) : b);
		}
		while (rest != 0);
	}

	/// <summary>The private tournament is keyed by the given tournament id (its group); its owner may replace it.</summary>
	public void CreatePrivateTournament(Call c)
	{
		Tournament existing;
		int id = c.Int("tournamentid");
		if (this.privates.TryGetValue(id, out existing) && existing.Owner != c.Player)
		{
			c.Fail(Codes.Unknown, "tournament exists");
			return;
		}
		long start = c.Long("starttime");
		this.privates[id] = new Tournament { Id = id, Owner = c.Player, Start = start, End = start + c.Int("duration") * 1000L, Properties = c.Str("properties") };
	}

	public void DeletePrivateTournament(Call c)
	{
		Tournament existing;
		if (!this.privates.TryGetValue(c.Int("ptid"), out existing) || existing.Owner != c.Player)
		{
			c.Fail(Codes.Unknown, "unknown tournament");
			return;
		}
		this.privates.Remove(existing.Id);
		this.rankings.Remove("p:" + existing.Id);
	}

	public void CreateGroup(Call c)
	{
		string name = c.Str("groupname");
		if (this.groups.ContainsKey(name))
		{
			c.Fail(Codes.GroupExists, "group exists");
			return;
		}
		this.groups[name] = ++this.nextId;
		c.Add(this.groups[name]);
	}

	// ---- cups: points per place (101 - place, at least 0) in every public ranking ----------------

	private Dictionary<Player, int> CupPoints()
	{
		Dictionary<Player, int> points = this.players.ToDictionary(p => p, p => 0);
		foreach (string key in this.rankings.Keys.Where(k => !k.StartsWith("p:", StringComparison.Ordinal)).ToList())
		{
			List<Result> ranking = this.Ranking(key);
			for (int i = 0; i < ranking.Count; i++)
			{
				points[ranking[i].Player] += Math.Max(0, 100 - i);
			}
		}
		return points;
	}

	public void PlayerCupRank(Call c)
	{
		Player player = this.Find(c.Str("nickname"));
		if (player == null)
		{
			c.Fail(Codes.Unknown, "unknown player");
			return;
		}
		Dictionary<Player, int> points = this.CupPoints();
		c.Add(points[player], 1 + points.Values.Count(v => v > points[player]));
	}

	/// <summary>The division is the player's nation: its points summed, its place among nations.</summary>
	public void GlobalCupRank(Call c)
	{
		Player player = this.Find(c.Str("nickname"));
		if (player == null)
		{
			c.Fail(Codes.Unknown, "unknown player");
			return;
		}
		Dictionary<int, int> nations = this.CupPoints().GroupBy(p => p.Key.Location).ToDictionary(g => g.Key, g => g.Sum(p => p.Value));
		c.Add(nations[player.Location], 1 + nations.Values.Count(v => v > nations[player.Location]));
	}

	public void WorldLeaders(Call c)
	{
		foreach (KeyValuePair<Player, int> pair in this.CupPoints().Where(p => p.Value > 0).OrderByDescending(p => p.Value).ThenBy(p => p.Key.Nick).Take(10))
		{
			c.Add(pair.Key.Nick);
		}
	}

	// ---- friends ---------------------------------------------------------------------------------

	public void SearchPlayers(Call c)
	{
		string pattern = c.Str("pattern");
		if (pattern.Length < 3)
		{
			c.Fail(Codes.Unknown, "pattern too short");
			return;
		}
		foreach (Player player in this.players.Where(p => p != c.Player && p.Nick.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(p => p.Nick).Take(50))
		{
			c.Add(player.Nick);
		}
	}

	/// <summary>Results: 1 if the friend is in the list afterwards (StateFriends drops a 0 from its list), 1 if it already was.</summary>
	public void Friend(Call c)
	{
		Player other = this.Find(c.Str("friend"));
		if (other == null || other == c.Player)
		{
			c.Add(0, 0);
		}
		else if (c.Flag("add"))
		{
			bool added = c.Player.Friends.Add(other.Nick);
			c.Add(1, added ? 0 : 1);
		}
		else
		{
			c.Player.Friends.Remove(other.Nick);
			c.Add(0, 0);
		}
	}

	/// <summary>PRIVATE: the friend list; WEB: the friends signed in with a social id.</summary>
	public void FriendGroup(Call c)
	{
		IEnumerable<Player> members = c.Player.Friends.Select(this.Find).Where(p => p != null);
		if (c.Str("group") == "WEB")
		{
			members = members.Where(p => p.FbId.Length > 0);
		}
		c.Add(string.Join(";", members.Select(p => "(" + p.Nick + "," + p.FbId + ")")));
	}

	// ---- friend duels ----------------------------------------------------------------------------

	private IEnumerable<FriendDuel> Between(Player a, Player b)
	{
		return this.duels.Where(d => (d.Challenger == a && d.Challenged == b) || (d.Challenger == b && d.Challenged == a));
	}

	private static bool Open(FriendDuel duel) { return duel.State < FriendDuel.Finished; }

	private static IEnumerable<int> TrackIds(Player player)
	{
		string text;
		player.Properties.TryGetValue("TRACKLIST", out text);
		return Regex.Matches(text ?? string.Empty, @"\d+").Select(m => int.Parse(m.Value, CultureInfo.InvariantCulture)).Distinct();
	}

	/// <summary>Duel slots: tracks in both players' TRACKLIST (else the configured duel tracks), the mode configured for the track (else default), its weather (SlotWeather).</summary>
	private List<int[]> Slots(Player a, Player b)
	{
		List<int> ids = Store.TrackIds(a).Intersect(Store.TrackIds(b)).ToList();
		if (ids.Count == 0)
		{
			ids = this.settings.DuelTracks.Select(t => t.Key).ToList();
		}
		long day = Store.Now / Store.Day;
		return ids.Take(6).Select(id =>
		{
			int mode = this.DuelMode(id);
			return new[] { id, mode, Store.SlotWeather(mode, id + day) };
		}).ToList();
	}

	/// <summary>A duel's weather: a mini mode's is the one the game races it in (snow for extreme ice, else sun), the default mode's turns with n.</summary>
	private static int SlotWeather(int mode, long n)
	{
		return mode == 0 ? Store.GameWeather(n) : mode == 2 ? 4 : 3;
	}

	private int DuelMode(int track)
	{
		int index = this.settings.DuelTracks.FindIndex(t => t.Key == track);
		return index < 0 ? 0 : this.settings.DuelModes[index];
	}

	/// <summary>Whether a duel race beats the other's: time attack (mode 3) by the longer countdown, every other mode by the lower time.</summary>
	private static bool Beats(int mode, int time, int other)
	{
		return time > 0 && (mode == 3 ? time > other : time < other);
	}

	/// <summary>One of the game's weathers (ICE 2, SUN 3, SNOW 4), turning with n.</summary>
	private static int GameWeather(long n)
	{
		return 2 + (int)(n % 3);
	}

	private Player Opponent(Call c)
	{
		Player other = this.Find(c.Str("opponent"));
		if (other == null || other == c.Player)
		{
			c.Fail(Codes.Unknown, "unknown opponent");
			return null;
		}
		if (this.Between(c.Player, other).Count(d => d.Challenger == c.Player && Store.Open(d)) >= this.settings.MaxChallenges)
		{
			c.Fail(Codes.DuelMaxChallenges, "too many challenges");
			return null;
		}
		return other;
	}

	public void PendingDuels(Call c)
	{
		Player other = this.Opponent(c);
		if (other != null)
		{
			foreach (int[] slot in this.Slots(c.Player, other))
			{
				c.Add(slot[0] + "," + slot[1] + "," + slot[2]);
			}
		}
	}

	/// <summary>"acceptduel": a new duel on the chosen slot "track,mode,weather".</summary>
	public void AcceptDuel(Call c)
	{
		Player other = this.Opponent(c);
		int[] slot = c.Str("duel").Split(',').Select(s => { int v; int.TryParse(s, out v); return v; }).ToArray();
		if (other != null && slot.Length == 3)
		{
			this.NewDuel(c, other, slot);
		}
		else if (other != null)
		{
			c.Fail(Codes.Unknown, "bad duel slot");
		}
	}

	/// <summary>"duel": a rematch on the track of duel duelid, or a new duel on the first free slot.</summary>
	public void Challenge(Call c)
	{
		Player other = this.Opponent(c);
		if (other == null)
		{
			return;
		}
		FriendDuel previous = this.Between(c.Player, other).FirstOrDefault(d => d.Id == c.Int("duelid"));
		List<int[]> slots = this.Slots(c.Player, other);
		int[] slot = previous != null ? new[] { previous.Track, previous.Mode, previous.Weather } : slots.Count > 0 ? slots[this.Between(c.Player, other).Count() % slots.Count] : null;
		if (slot == null)
		{
			c.Fail(Codes.Unknown, "no duel tracks");
			return;
		}
		this.NewDuel(c, other, slot);
	}

	/// <summary>Results: the duel id, the opponent's record and best race on that slot's qualifying, its game id, the slot, a credit, the seconds the duel stays open and the opponent's level.</summary>
	private void NewDuel(Call c, Player other, int[] slot)
	{
		FriendDuel duel = new FriendDuel { Id = ++this.nextId, Challenger = c.Player, Challenged = other, Track = slot[0], Mode = slot[1], Weather = slot[2], Since = Store.Now };
		this.duels.Add(duel);
		List<Result> ranking = this.Ranking("q:" + slot[0] + ":" + slot[2] + ":" + slot[1]);
		Result best = Store.Own(ranking, other);
		c.Add(duel.Id, best != null ? Store.Record(ranking, best) : Store.Record(other, 0, string.Empty, 0, 0), best == null ? string.Empty : best.Race, best == null ? string.Empty : best.GameId.ToString(CultureInfo.InvariantCulture), string.Join(",", slot), ++this.nextId, Store.SecondsLeft(duel), other.Level);
	}

	/// <summary>The seconds until a duel runs out (three days after it was made).</summary>
	private static long SecondsLeft(FriendDuel d)
	{
		return Math.Max(0, (d.Since + 3 * Store.Day - Store.Now) / 1000);
	}

	private FriendDuel DuelOf(Call c)
	{
		FriendDuel duel = this.duels.FirstOrDefault(d => d.Id == c.Int("friendduelid") && (d.Challenger == c.Player || d.Challenged == c.Player));
		if (duel == null)
		{
			c.Fail(Codes.Unknown, "unknown duel");
		}
		return duel;
	}

	/// <summary>"friendduel": the challenged player takes on (or declines) a duel whose challenger has raced.</summary>
	public void AnswerDuel(Call c)
	{
		FriendDuel duel = this.DuelOf(c);
		if (duel == null)
		{
			return;
		}
		if (duel.Challenged != c.Player || duel.State != FriendDuel.Waiting)
		{
			c.Fail(Codes.DuelMultipleAccept, "duel already taken");
			return;
		}
		if (!c.Flag("accept"))
		{
			duel.State = FriendDuel.Declined;
			return;
		}
		duel.State = FriendDuel.Accepted;
		c.Add(1, duel.Id, duel.Track + "," + duel.Mode + "," + duel.Weather, duel.ChallengerRace, duel.Id);
		c.Add(Store.Record(c.Player, duel.Since, string.Empty, 0, 0), Store.Record(duel.Challenger, duel.Since, string.Empty, duel.ChallengerTime, 0), duel.ChallengerTime, ++this.nextId, Store.SecondsLeft(duel), duel.Challenger.Level);
	}

	/// <summary>
	/// A duel race: the challenger's first (the duel then waits for the friend), then the friend's, which
	/// settles it (by the mode's rule, see Beats; a tie goes to the friend as the client's replay counts it; a
	/// surrender loses). Results for the settling race: 1 for a win, the challenger's race, the player's wins
	/// against the friend, 1 for a win.
	/// </summary>
	public void SendFriendDuel(Call c)
	{
		FriendDuel duel = this.DuelOf(c);
		if (duel == null)
		{
			return;
		}
		int time = Store.ResultTime(c.Str("result"));
		if (duel.Challenger == c.Player && duel.State == FriendDuel.Created)
		{
			duel.ChallengerTime = time;
			duel.ChallengerRace = c.Str("gamestream");
			duel.State = c.Flag("surrender") ? FriendDuel.Finished : FriendDuel.Waiting;
			duel.Winner = c.Flag("surrender") ? duel.Challenged : null;
			if (duel.Winner != null)
			{
				Console.WriteLine("duel " + duel.Id + ": " + duel.Winner.Nick + " wins");
			}
			return;
		}
		if (duel.Challenged != c.Player || duel.State != FriendDuel.Accepted)
		{
			c.Fail(Codes.Unknown, "duel not open for a race");
			return;
		}
		duel.ChallengedTime = time;
		duel.ChallengedRace = c.Str("gamestream");
		duel.State = FriendDuel.Finished;
		duel.Winner = !c.Flag("surrender") && time > 0 && (time == duel.ChallengerTime || Store.Beats(duel.Mode, time, duel.ChallengerTime)) ? duel.Challenged : duel.Challenger;
		bool won = duel.Winner == c.Player;
		Console.WriteLine("duel " + duel.Id + ": " + duel.Winner.Nick + " wins");
		c.Add(won ? 1 : 0, duel.ChallengerRace, this.Wins(c.Player, duel.Challenger), won ? 1 : 0);
	}

	/// <summary>The milliseconds of a result "(key,ms)".</summary>
	private static int ResultTime(string result)
	{
		Match match = Regex.Match(result ?? string.Empty, @",\s*(-?\d+)\)?\s*$");
		return match.Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
	}

	private int Wins(Player player, Player against)
	{
		return this.Between(player, against).Count(d => d.State == FriendDuel.Finished && d.Winner == player);
	}

	/// <summary>A settled duel the friend raced, listed to its challenger until its replay is fetched.</summary>
	private static bool ToWatch(FriendDuel d, Player player)
	{
		return d.State == FriendDuel.Finished && d.Challenger == player && d.ChallengedRace.Length > 0 && !d.Fetched;
	}

	/// <summary>"(id,challenger,challenged,deadline,role,state,isfriend,status,challengerwins,challengedwins,track,mode,weather)" per open duel the player sees (and per settled one to watch).</summary>
	public void FriendDuels(Call c)
	{
		List<string> records = new List<string>();
		foreach (FriendDuel d in this.duels.Where(d => (Store.Open(d) && (d.Challenger == c.Player || (d.Challenged == c.Player && d.State != FriendDuel.Created))) || Store.ToWatch(d, c.Player)))
		{
			Player other = d.Challenger == c.Player ? d.Challenged : d.Challenger;
			records.Add(string.Format(CultureInfo.InvariantCulture, "({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},{12})", d.Id, d.Challenger.Nick, d.Challenged.Nick, Store.SecondsLeft(d), d.Challenger == c.Player ? 0 : 1, d.State, c.Player.Friends.Contains(other.Nick) ? 1 : 0, new[] { "CREATED", "WAITING", "ACCEPTED", "FINISHED" }[d.State], this.Wins(d.Challenger, d.Challenged), this.Wins(d.Challenged, d.Challenger), d.Track, d.Mode, d.Weather));
		}
		if (records.Count > 0)
		{
			c.Add(string.Join(";", records));
		}
	}

	public void InvitationCount(Call c)
	{
		c.Add(this.duels.Count(d => d.Challenged == c.Player && d.State == FriendDuel.Waiting));
	}

	public void FriendDuelStats(Call c)
	{
		Player other = this.Find(c.Str("player2"));
		if (other == null)
		{
			c.Fail(Codes.Unknown, "unknown player");
			return;
		}
		c.Add(this.Wins(c.Player, other), this.Wins(other, c.Player), Store.Record(c.Player, Store.Now, string.Empty, 0, 0), Store.Record(other, Store.Now, string.Empty, 0, 0));
	}

	/// <summary>Both sides of a duel: race, ghost id, "time_ms;ms", then each one's record (time, place 1 for the winner).</summary>
	public void GetFriendDuel(Call c)
	{
		FriendDuel d = this.DuelOf(c);
		if (d == null)
		{
			return;
		}
		d.Fetched |= d.Challenger == c.Player && d.State == FriendDuel.Finished;
		c.Add(d.ChallengerRace, d.Id, "time_ms;" + d.ChallengerTime, d.ChallengedRace, d.Id, "time_ms;" + d.ChallengedTime);
		c.Add(Store.Record(d.Challenger, d.Since, string.Empty, d.ChallengerTime, d.Winner == null ? 0 : d.Winner == d.Challenger ? 1 : 2), Store.Record(d.Challenged, d.Since, string.Empty, d.ChallengedTime, d.Winner == null ? 0 : d.Winner == d.Challenged ? 1 : 2));
	}

	// ---- public duels ----------------------------------------------------------------------------

	/// <summary>
	/// A public duel: the pool (configured duel track and its mode) turning with the player's duel count, its weather by
	/// day, and as opponent another player's best race in that pool (else on that track's qualifying); then the player's own
	/// record, a credit, its seconds and the opponent's level.
	/// </summary>
	public void DuelInfo(Call c)
	{
		if (this.settings.DuelTracks.Count == 0)
		{
			c.Fail(Codes.Unknown, "no duel tracks");
			return;
		}
		int index = (c.Player.DuelWins + c.Player.DuelLosses) % this.settings.DuelTracks.Count;
		KeyValuePair<int, string> track = this.settings.DuelTracks[index];
		DuelOffer offer = new DuelOffer { Key = "d" + (++this.nextId), Pool = index + 1, Track = track.Key, Name = track.Value, Mode = this.settings.DuelModes[index], Weather = Store.SlotWeather(this.settings.DuelModes[index], track.Key + Store.Now / Store.Day), Stake = this.settings.DuelStake };
		List<Result> races;
		this.poolRaces.TryGetValue(offer.Pool, out races);
		List<Result> candidates = (races ?? new List<Result>()).Concat(this.Ranking("q:" + offer.Track + ":" + offer.Weather + ":" + offer.Mode)).Where(r => r.Player != c.Player).ToList();
		offer.Opponent = candidates.OrderBy(r => r.Time).FirstOrDefault();
		if (offer.Opponent == null)
		{
			c.Fail(Codes.Unknown, "no opponent");
			return;
		}
		c.Player.Offer = offer;
		c.Add(offer.Pool, offer.Key, offer.Stake, offer.Stake * 2, offer.Name, offer.Track, offer.Mode, offer.Weather);
		c.Add(Store.Record(offer.Opponent.Player, offer.Opponent.At, string.Empty, offer.Opponent.Time, 0), offer.Opponent.Race);
		c.Add(Store.Record(c.Player, Store.Now, string.Empty, 0, 0), ++this.nextId, this.settings.CreditSeconds, offer.Opponent.Player.Level);
	}

	/// <summary>A public duel race "(key,ms)": beating the offered opponent wins the money; the race joins the pool.</summary>
	public void SendDuel(Call c)
	{
		DuelOffer offer = c.Player.Offer;
		string result = c.Str("result");
		if (offer == null || offer.Pool != c.Int("poolid") || !result.Trim('(').StartsWith(offer.Key + ",", StringComparison.Ordinal))
		{
			c.Add(0);
			return;
		}
		c.Player.Offer = null;
		int time = Store.ResultTime(result);
		bool won = Store.Beats(offer.Mode, time, offer.Opponent.Time);
		Console.WriteLine("public duel " + c.Player.Nick + ": " + time + " against " + offer.Opponent.Player.Nick + " " + offer.Opponent.Time + (won ? ", won" : ", lost"));
		c.Player.DuelPoints = Math.Max(0, c.Player.DuelPoints + (won ? offer.Stake : -offer.Stake));
		if (won)
		{
			c.Player.DuelWins++;
		}
		else
		{
			c.Player.DuelLosses++;
		}
		List<Result> races;
		if (!this.poolRaces.TryGetValue(offer.Pool, out races))
		{
			races = this.poolRaces[offer.Pool] = new List<Result>();
		}
		races.RemoveAll(r => r.Player == c.Player);
		races.Add(new Result { Player = c.Player, Time = time, Race = c.Str("gamestream"), At = Store.Now, GameId = ++this.nextId });
		c.Add(1);
	}

	/// <summary>Duel points ranking (the points stand in the record's time field): result 0 the player's nation when kind is 1, else all; result 1 all.</summary>
	public void DuelRanking(Call c)
	{
		List<Player> ranking = this.players.Where(p => p.DuelWins + p.DuelLosses > 0).OrderByDescending(p => p.DuelPoints).ThenBy(p => p.Nick).ToList();
		int count = Math.Max(1, c.Int("count"));
		Func<IEnumerable<Player>, string> records = list => string.Join(";", list.Take(count).Select(p => Store.Record(p, Store.Now, string.Empty, p.DuelPoints, ranking.IndexOf(p) + 1)));
		c.Add(records(c.Int("kind") == 1 ? ranking.Where(p => p.Location == c.Player.Location) : ranking), records(ranking));
	}
}
