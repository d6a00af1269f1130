// Stands in for the game's server: listens on 127.0.0.1, reads one JSON line per message (log-in, command batch) and answers each command from the in-memory store.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

internal static partial class Program
{
	private static Store store;

	/// <summary>Each command the client sends: whether it needs a logged-in session, and its rule in the store.</summary>
	private static Dictionary<string, KeyValuePair<bool, Action<Call>>> commands;

	private static void Add(string name, bool login, Action<Call> rule)
	{
		Program.commands[name] = new KeyValuePair<bool, Action<Call>>(login, rule);
	}

	private static int Main(string[] args)
	{
		Settings settings = new Settings();
		for (int i = 0; i < args.Length; i++)
		{
			string value = i + 1 < args.Length ? args[i + 1] : string.Empty;
			switch (args[i])
			{
			case "--country": settings.Country = value; i++; break;
			case "--server-id": settings.ServerId = value; i++; break;
			case "--version": settings.Version = value; i++; break;
			case "--terms-update": settings.TermsUpdate = true; break;
			case "--files": settings.Files = Path.GetFullPath(value); i++; break;
			case "--calendar": settings.Calendar = File.ReadAllText(value).Trim(); i++; break;
			case "--tournaments": settings.TournamentsFile = value; i++; break;
			case "--results": settings.ResultsFile = value; i++; break;
			case "--admin": settings.Admin = value; i++; break;
			case "--achievements": settings.AchievementConfig = File.ReadAllText(value).Trim(); i++; break;
			case "--max-challenges": settings.MaxChallenges = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
			case "--credit-seconds": settings.CreditSeconds = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
			case "--tournament-days": settings.TournamentDays = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
			case "--inventory-modification": settings.InventoryModification = value; i++; break;
			case "--offer": settings.Offers.Add(value); i++; break;
			case "--time": Store.ClockOffset = DateTimeOffset.Parse(value, CultureInfo.InvariantCulture).ToUnixTimeMilliseconds() - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); i++; break;
			case "--duel-stake": settings.DuelStake = int.Parse(value, CultureInfo.InvariantCulture); i++; break;
			case "--duel-tracks":
				// "id:name,id:name:mode" (the game mode, default 0)
				foreach (string entry in value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] parts = entry.Split(new[] { ':' }, 3);
					settings.DuelTracks.Add(new KeyValuePair<int, string>(int.Parse(parts[0], CultureInfo.InvariantCulture), parts.Length > 1 ? parts[1] : parts[0]));
					settings.DuelModes.Add(parts.Length > 2 ? int.Parse(parts[2], CultureInfo.InvariantCulture) : 0);
				}
				i++;
				break;
			default:
				int port;
				if (!int.TryParse(args[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
				{
					Console.Error.WriteLine("unknown argument " + args[i]);
					return 2;
				}
				settings.Port = port;
				break;
			}
		}
		Program.store = new Store(settings);
		Program.store.AddAdmin();
		Program.Register(Program.store);
		TcpListener listener = new TcpListener(IPAddress.Loopback, settings.Port);
		listener.Start();
		Console.WriteLine("GameServer listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
		Console.Out.Flush();
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			Task.Run(() => Program.Serve(client, settings));
		}
	}

	private static void Register(Store s)
	{
		Program.commands = new Dictionary<string, KeyValuePair<bool, Action<Call>>>();
		// sessionless: the single-batch channel, registration and set-up
		Program.Add("getcountry", false, s.Country);
		Program.Add("servertime", false, s.ServerTime);
		Program.Add("getcompetitioncalendar", false, s.Calendar);
		Program.Add("getachievementconfig", false, s.AchievementConfig);
		Program.Add("registerinstallationdevice", false, s.RegisterDevice);
		Program.Add("getinventory", false, s.GetInventory);
		Program.Add("setinventory", false, s.SetInventory);
		Program.Add("purchase", false, s.Purchase);
		Program.Add("virtualpurchase", false, s.VirtualPurchase);
		Program.Add("getspecialoffers", false, s.SpecialOffers);
		Program.Add("register", false, s.Register);
		Program.Add("edition", false, s.Edition);
		Program.Add("createnickname", false, s.CreateNickname);
		Program.Add("getplayersbyfbid", false, s.PlayersByFbId);
		Program.Add("stats_diga", false, s.Stats);
		Program.Add("errorproducer", false, s.ErrorProducer);
		// the logged-in player
		Program.Add("updateplayer", true, s.UpdatePlayer);
		Program.Add("playerdata", true, s.PlayerData);
		Program.Add("player", true, s.PlayerLocation);
		Program.Add("setlocation", true, s.SetLocation);
		Program.Add("setproperty", true, s.SetProperty);
		Program.Add("getproperties", true, s.GetProperties);
		Program.Add("xpsync", true, s.XpSync);
		Program.Add("sendachievements", true, s.SendAchievements);
		Program.Add("facebookconnect", true, s.FacebookConnect);
		Program.Add("searchplayers", true, s.SearchPlayers);
		Program.Add("friend", true, s.Friend);
		Program.Add("friendgroup", true, s.FriendGroup);
		// races, rankings, tournaments
		Program.Add("scores", true, s.Scores);
		Program.Add("credits", true, s.Credits);
		Program.Add("sendresult", true, c => s.SendResult(c, false));
		Program.Add("sendprivateresult", true, c => s.SendResult(c, true));
		Program.Add("tournamentinfo", true, s.TournamentInfo);
		Program.Add("privateranking", true, s.PrivateRanking);
		Program.Add("fbranking", true, s.FbRanking);
		Program.Add("ghost", true, s.Ghost);
		Program.Add("ghostrange", true, s.GhostRange);
		Program.Add("getuncheckedgames", true, s.UncheckedGames);
		Program.Add("setcheckedgame", true, s.SetCheckedGame);
		Program.Add("tournament", true, s.TournamentOf);
		Program.Add("tournamentdata", true, s.TournamentData);
		Program.Add("competitionranks", true, s.CompetitionRanks);
		Program.Add("createprivatetournament", true, s.CreatePrivateTournament);
		Program.Add("deleteprivatetournament", true, s.DeletePrivateTournament);
		Program.Add("creategroup", true, s.CreateGroup);
		Program.Add("playercuprank", true, s.PlayerCupRank);
		Program.Add("globalcuprank", true, s.GlobalCupRank);
		Program.Add("worldleaders", true, s.WorldLeaders);
		// duels
		Program.Add("getpendingduels", true, s.PendingDuels);
		Program.Add("acceptduel", true, s.AcceptDuel);
		Program.Add("duel", true, s.Challenge);
		Program.Add("friendduel", true, s.AnswerDuel);
		Program.Add("sendfriendduel", true, s.SendFriendDuel);
		Program.Add("getfriendduels", true, s.FriendDuels);
		Program.Add("getnuminvitations", true, s.InvitationCount);
		Program.Add("getfriendduelstats", true, s.FriendDuelStats);
		Program.Add("getfriendduel", true, s.GetFriendDuel);
		Program.Add("duelinfo", true, s.DuelInfo);
		Program.Add("sendduel", true, s.SendDuel);
		Program.Add("duelranking", true, s.DuelRanking);
	}

	/// <summary>One connection: a log-in frame opens the session, each batch gets one result frame per command.</summary>
	private static void Serve(TcpClient client, Settings settings)
	{
		Session session = new Session();
		try
		{
			using (client)
			using (StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false)))
			using (StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)))
			{
				writer.AutoFlush = true;
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.Trim().Length == 0)
					{
						continue;
					}
					if (line.StartsWith("GET ", StringComparison.Ordinal))
					{
						Program.ServeUpdate(line, reader, client.GetStream(), settings);
						return;
					}
					JsonObject frame = JsonNode.Parse(line).AsObject();
					string kind = Program.Text(frame["t"]);
					if (kind == "login")
					{
						writer.WriteLine(Program.Login(frame, session, settings).ToJsonString());
					}
					else if (kind == "batch")
					{
						int index = 0;
						foreach (JsonNode command in (frame["commands"] as JsonArray) ?? new JsonArray())
						{
							writer.WriteLine(Program.Run(command.AsObject(), session, frame["id"], index++).ToJsonString());
						}
					}
					else
					{
						writer.WriteLine(new JsonObject { ["t"] = "error", ["code"] = Codes.Unknown, ["message"] = "unknown message " + kind }.ToJsonString());
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Error.WriteLine("connection closed: " + ex.Message);
		}
	}

	/// <summary>
	/// The update server (the client's -updateserver http://127.0.0.1:PORT) on the same port: an HTTP GET of a
	/// file in the folder given with --files (VersionHistory.xml, a news feed, a live-asset archive) gets that file;
	/// a live-asset archive (liveassets_TYPE.par.bin) not in it gets an archive with no updated assets; the root answers
	/// empty (the server is up); anything else is not found.
	/// </summary>
	private static void ServeUpdate(string requestLine, StreamReader reader, Stream stream, Settings settings)
	{
		string header;
		while (!string.IsNullOrEmpty(header = reader.ReadLine()))
		{
		}
		string path = Uri.UnescapeDataString(requestLine.Split(' ')[1].Split('?')[0]);
		byte[] body = new byte[0];
		string file = settings.Files == null ? null : Path.GetFullPath(Path.Combine(settings.Files, path.TrimStart('/')));
		bool found = file != null && file.StartsWith(settings.Files + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(file);
		if (found)
		{
			body = File.ReadAllBytes(file);
		}
		else if (found = path == "/")
		{
			// The root answers empty: a check that the server is up.
		}
		else if (found = path.EndsWith(".par.bin", StringComparison.Ordinal))
		{
			// A gzip-packed protobuf archive without entries.
			using (MemoryStream packed = new MemoryStream())
			{
				using (System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(packed, System.IO.Compression.CompressionMode.Compress, true))
				{
				}
				body = packed.ToArray();
			}
		}
		Console.WriteLine("GET " + path + (found ? string.Empty : " -> 404"));
		byte[] head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found") + "\r\nContent-Type: application/octet-stream\r\nContent-Length: "
			+ body.Length.ToString(CultureInfo.InvariantCulture) + "\r\nConnection: close\r\n\r\n");
		stream.Write(head, 0, head.Length);
		stream.Write(body, 0, body.Length);
	}

	private static JsonObject Login(JsonObject frame, Session session, Settings settings)
	{
		int code;
		string message;
		Player player;
		lock (Program.store)
		{
			player = Program.store.Login(Program.Text(frame["nick"]), Program.Text(frame["password"]), Program.Text(frame["socialId"]), Program.Text(frame["version"]), out code, out message);
			if (player != null && Program.Text(frame["edition"]).Length > 0)
			{
				player.Edition = session.Edition = Program.Text(frame["edition"]);
			}
		}
		session.Player = player;
		Console.WriteLine("login " + Program.Text(frame["nick"]) + ": " + (player != null ? "ok" : message));
		if (player == null)
		{
			return new JsonObject { ["t"] = "error", ["code"] = code, ["message"] = message };
		}
		return new JsonObject
		{
			["t"] = "login",
			["userId"] = player.Id.ToString(CultureInfo.InvariantCulture),
			["serverId"] = settings.ServerId,
			["nick"] = player.Nick,
			["password"] = player.Password,
			["socialId"] = player.FbId,
			["socialName"] = player.FbName,
			// The network the account was connected with (facebookconnect or a social registration: 2, Facebook), -1 none.
			["socialType"] = player.FbId.Length > 0 ? "2" : "-1",
			["agb"] = settings.TermsUpdate ? "1" : "0"
		};
	}

	private static JsonObject Run(JsonObject command, Session session, JsonNode batchId, int index)
	{
		Call call = new Call { Session = session };
		string name = Program.Text(command["cmd"]);
		foreach (JsonNode pair in (command["params"] as JsonArray) ?? new JsonArray())
		{
			JsonArray entry = pair as JsonArray;
			if (entry != null && entry.Count == 2)
			{
				call.Params[Program.Text(entry[0])] = Program.Text(entry[1]);
			}
		}
		KeyValuePair<bool, Action<Call>> rule;
		if (!Program.commands.TryGetValue(name, out rule))
		{
			call.Fail(Codes.Unknown, "unknown command " + name);
		}
		else if (rule.Key && session.Player == null)
		{
			call.Fail(Codes.Unknown, "not logged in");
		}
		else
		{
			lock (Program.store)
			{
				rule.Value(call);
			}
		}
		Console.WriteLine(name + (call.Error != Codes.Ok ? " -> error " + call.Error + " " + call.Message : string.Empty));
		JsonObject named = new JsonObject();
		foreach (KeyValuePair<string, string> pair in call.Named)
		{
			named[pair.Key] = pair.Value;
		}
		return new JsonObject
		{
			["t"] = "result",
			["id"] = batchId == null ? null : batchId.DeepClone(),
			["index"] = index,
			["error"] = call.Error,
			["message"] = call.Message,
			["results"] = new JsonArray(call.Results.Select(r => (JsonNode)JsonValue.Create(r)).ToArray()),
			["named"] = named
		};
	}

	/// <summary>A JSON value as text (strings as they are, other values as written).</summary>
	private static string Text(JsonNode node)
	{
		if (node == null)
		{
			return string.Empty;
		}
		string text;
		JsonValue value = node as JsonValue;
		return value != null && value.TryGetValue<string>(out text) ? text : node.ToJsonString();
	}
}
