using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// Tracks, the race calendar, cups, tournaments and rankings, from the player and on the server stand-in's wire.
	public class CompetitionTests
	{
		private const long Day = 86400000L;

		// A running tournament on track 1, a qualifier for the one on track 2 that has not begun.
		private static string Calendar()
		{
			long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			string Entry(int id, bool qualifier, int track, long start, long end) => "<XmlTrackActivatorEntry><Enabled>true</Enabled><EndTime>" + end + "</EndTime><Id>" + id
				+ "</Id><IsQualifier>" + (qualifier ? "true" : "false") + "</IsQualifier><QualificationThreshold>90000</QualificationThreshold><RaceClass>0</RaceClass><StartTime>" + start
				+ "</StartTime><TrackId>" + track + "</TrackId><WeatherId>4</WeatherId></XmlTrackActivatorEntry>";
			string file = Path.Combine(PlayerRun.NewDataDir(), "calendar.xml");
			File.WriteAllText(file, "<XmlTrackActivator><Tracks>" + Entry(1, false, 1, now - Day, now + Day) + Entry(2, true, 2, now - Day, now + Day)
				+ Entry(3, false, 2, now + Day, now + 2 * Day) + "</Tracks></XmlTrackActivator>");
			return file;
		}

		[Fact]
		public void ServerRanksTournamentsQualifiesAndCountsCupPoints()
		{
			string results = Path.Combine(PlayerRun.NewDataDir(), "results.txt");
			File.WriteAllText(results, "Anna,2,t:1,91234\nBen,1,t:1,93456\nCara,2,t:1,92000\n");
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog, "--tournaments " + Calendar() + " --results " + results))
			using (Wire wire = new Wire(serverArgument))
			{
				Assert.Equal(0, wire.Call("register", "nickname", "Zed", "password", "pw")["error"].GetValue<int>());
				Assert.Equal("login", (string)wire.Send(new JsonObject { ["t"] = "login", ["nick"] = "Zed", ["password"] = "pw" })["t"]);

				// The tournament's ranking, fastest first; the running tournament of track 1 is the calendar's.
				JsonObject info = wire.Call("tournamentinfo", "tournamentid", "1", "count", "3", "kind", "0");
				Assert.Equal(new[] { "Anna", "Cara", "Ben" }, Regex.Matches((string)info["results"][1], @"\(\d+,[^,]*,(\w+),").Select(m => m.Groups[1].Value));
				Assert.Equal("1", (string)wire.Call("tournament", "trackid", "1", "gamemode", "0")["named"]["id"]);

				// A qualifying race in the tournament's weather qualifies, and the qualified player is entered.
				Assert.Empty(wire.Call("competitionranks")["named"].AsObject());
				JsonObject credit = wire.Call("credits", "trackid", "2", "weather", "4", "gamemode", "0");
				JsonObject sent = wire.Call("sendresult", "credit", (string)credit["results"][0], "time", "95000", "race", "r");
				Assert.Equal("3", (string)sent["results"][2]);
				byte[] rank = Convert.FromBase64String((string)wire.Call("competitionranks")["named"]["3"]);
				Assert.Equal(new byte[] { 1 << 3, 0, 2 << 3, 0, 3 << 3, 1, 4 << 3, 1, 5 << 3, 1 }, rank);

				// Cup points: 100 for a first place (Anna, and Zed in the qualifying), 99 for a second, ...
				JsonObject cup = wire.Call("playercuprank", "nickname", "Cara");
				Assert.Equal(new[] { "99", "3" }, cup["results"].AsArray().Select(r => (string)r));
				Assert.Equal("unknown player", (string)wire.Call("globalcuprank", "nickname", "Nobody")["message"]);
				server.Kill();
			}
		}

		[Fact]
		public void ACalendarFailingItsCheckIsRefusedAndAskedForAgainOnceItsTimeIsUp()
		{
			// One block of the key's size, not signed with the maker's key.
			string calendar = Path.Combine(PlayerRun.NewDataDir(), "calendar.txt");
			File.WriteAllText(calendar, Convert.ToBase64String(Enumerable.Range(1, 128).Select(b => (byte)b).ToArray()));
			string data = PlayerRun.NewDataDir();
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog, "--calendar " + calendar))
			{
				string updateServer = "-updateserver http://" + serverArgument.Substring("-server ".Length);
				string output = PlayerRun.Play(data, "frames 300;frames 27300", serverArgument, updateServer);
				server.Kill();
				Assert.Contains("decode error", output);
				Assert.DoesNotContain("Exception", output);
				// The calendar the client had (none) stays; after 15 minutes it asked again.
				Assert.Contains("<ServerTrackActivation Encoded=\"\" />", File.ReadAllText(Path.Combine(data, "UserConfig.xml")));
				Assert.Equal(2, Regex.Matches(serverLog.Result, "^getcompetitioncalendar", RegexOptions.Multiline).Count);
			}
		}

		// The profile shows the player's cup rank and the nation's, asked for once per nickname.
		[Fact]
		public void ProfileShowsCupRanksAskedForOncePerNickname()
		{
			string results = Path.Combine(PlayerRun.NewDataDir(), "results.txt");
			File.WriteAllText(results, "Anna,2,t:1,91234\nBen,1,t:1,93456\n");
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log, "--tournaments " + Calendar() + " --results " + results))
			{
				// Registered, the profile shows; Back, and the profile again.
				string output = PlayerRun.Play(PlayerRun.NewDataDir(), AccountTests.OpenSignup + ";" + AccountTests.Register("zed_1", "secret1")
					+ ";screen;tap 100 728;frames 30;tap 40 40;frames 60;screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				// No points yet: behind Anna and Ben, third; the nation (none chosen) has none either: behind 2 and 1.
				Assert.Contains("\"World cup\"", screens[0]);
				Assert.Contains("\"Rank 3\"", screens[0]);
				Assert.Contains("\"Rank 3\"", screens[1]);
				Assert.Single(Regex.Matches(log.Result, "^playercuprank", RegexOptions.Multiline));
				Assert.Single(Regex.Matches(log.Result, "^globalcuprank", RegexOptions.Multiline));
			}
		}

		// From the start with the local calendar: World Cup opens the track pages (page by
		// page off the screen's edge); a premium track stays locked, a track not begun shows its unlock date,
		// the info popup names the leader, and Start on a track whose tournament the player qualified for
		// starts the tournament.
		[Fact]
		public void TrackPagesShowLocksAndTheInfoPopupAndStartPicksTheTournament()
		{
			string data = PlayerRun.NewDataDir();
			using (Process server = StartWithAQualifiedPlayer("zed_3", "secret3", data, out string[] args, out Task<string> log))
			{
				string output = PlayerRun.Play(data, Login("zed_3", "secret3") + ";tap 512 290;frames 60;tap 1112 540" + Waits(8)
					// Info on track 1 (two pages to the left).
					+ ";tap -798 230" + Waits(5)
					+ ";tap 100 728;frames 10;tap -808 585;frames 300", args);
				server.Kill();
				string[] screens = output.Substring(output.IndexOf("tap 1112 540")).Split("ok screen");
				Assert.Contains("\"Track4 unlocks on 01/12/2029 00:00\"", screens[7]);
				Assert.Contains("\"Tournament running:", screens[7]);
				Assert.Contains("Label [142 160 340 30] \"Locked\"", screens[7]);
				Assert.Contains("\"Tournament on Track1\"", screens[12]);
				Assert.Contains("\"Anna\"", screens[12]);
				Assert.Contains("\"1:31.234 (1.)\"", screens[12]);
				Assert.Contains("\"Snow\"", screens[12]);
				string config = File.ReadAllText(Path.Combine(data, "UserConfig.xml"));
				Assert.Contains("RaceType=\"3\"", config);
				Assert.Contains("TournamentId=\"1\"", config);
				Assert.Single(Regex.Matches(log.Result, "^tournament$", RegexOptions.Multiline));
			}
		}

		// A guest's Start on a tournament's track opens the online gate; logging in there goes on with the start,
		// to the race's menu.
		[Fact]
		public void AGuestWhoLogsInAtTheTournamentGateGoesOnToTheRace()
		{
			string data = PlayerRun.NewDataDir();
			using (Process server = StartWithAQualifiedPlayer("zed_4", "secret4", data, out string[] args, out Task<string> log))
			{
				string output = PlayerRun.Play(data, "frames 900;tap 512 290;frames 60;tap 1112 540;frames 240;tap -808 585;frames 300;"
					+ AccountTests.Login("zed_4", "secret4") + ";screen", args);
				server.Kill();
				Assert.Contains("Button [362 420 300 60] \"Ski setup\"", output);
			}
		}

		// From the start: Team Race opens the lobby; Create makes the group and a private tournament
		// starting now, which the reminder announces; Delete removes it on the server and in the profile.
		[Fact]
		public void TeamRaceLobbyCreatesAnnouncesAndDeletesAPrivateTournament()
		{
			string data = PlayerRun.NewDataDir();
			File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), "<ApplicationSettings><GsRuntimeFlags><boolean>true</boolean><boolean>false</boolean><boolean>true</boolean></GsRuntimeFlags></ApplicationSettings>");
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log))
			using (Wire wire = new Wire(args[0]))
			{
				wire.Call("register", "nickname", "zed_4", "password", Client.Logger.GetMd5Hash("secret4"));
				string output = PlayerRun.Play(data, Login("zed_4", "secret4") + ";tap 512 290;frames 60;tap 2912 540" + Waits(10)
					+ ";tap 500 180;type Ski Club;frames 1;tap 330 330" + Waits(10) + ";tap 690 330" + Waits(10), args);
				server.Kill();
				string[] screens = output.Substring(output.IndexOf("tap 2912 540")).Split("ok screen");
				Assert.Contains("\"Duration: 15 min\"", screens[9]);
				// The popup shows for a while after the tournament was made.
				Assert.Contains("\"Ski Club: from ", screens[19]);
				Assert.Matches("\"Ski Club is running, 00:1[45]:[0-9][0-9] left\"", string.Join("", screens.Skip(10).Take(10)));
				Assert.DoesNotContain("Ski Club: from", screens[29]);
				Assert.Matches("(?m)^creategroup\r?\ncreateprivatetournament$", log.Result);
				Assert.Contains("deleteprivatetournament", log.Result);
			}
		}

		// From the start: Start on the race menu asks for the world leaders before the new game;
		// after the tournament race the ranking marks the cup leader and the chasing pack, highlights the player,
		// and Next ranking turns from the international page to the national one (the player's flag), also when the player
		// is not among its leaders.
		[Fact]
		public void ATournamentRaceShowsTheWorldLeadersOnTheInternationalAndNationalRankings()
		{
			string data = PlayerRun.NewDataDir();
			string race = ";tap 512 290;frames 60;tap 1112 540" + Waits(8)
				+ ";tap -808 585" + Waits(8) + ";key Escape;frames 5;tap 512 350" + Waits(10)
				// Space starts the race once the new game is made (pressed again, as that may take a while under load).
				+ string.Concat(Enumerable.Repeat(";key Space;frames 30;screen", 10)) + ";frames 900" + Waits(8)
				+ ";tap 512 640;frames 30;tap 717 100;frames 60;screen;tap 300 640;frames 30;screen";
			using (Process server = StartWithAQualifiedPlayer("zed_5", "secret5", data, out string[] args, out Task<string> log))
			{
				string output = PlayerRun.Play(data, Login("zed_5", "secret5") + race, args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				string international = screens[screens.Length - 3], national = screens[screens.Length - 2];
				Assert.Matches("(?m)^worldleaders\r?\n(.|\n)*^scores", log.Result);
				Assert.Contains("Label [132 150 560 36] \"Tournament Track1\"", international);
				Assert.Contains("Texture [702 150 36 36] \"INT\"", international);
				Assert.Contains("Label [252 200 300 36] \"zed_5\"", international);
				Assert.Contains("Texture [132 200 760 36] \"Highlight\"", international);
				Assert.Contains("Texture [132 200 36 36] \"RankYellow\"", international);
				Assert.Contains("Texture [202 204 40 28] \"GER\"", international);
				Assert.Contains("Texture [132 236 36 36] \"RankRed\"", international);
				Assert.Contains("Label [252 236 300 36] \"Anna\"", international);
				Assert.Contains("Label [252 272 300 36] \"Ben\"", international);
				Assert.Contains("\"Web ranking\"", international);
				Assert.Contains("Texture [702 150 36 36] \"GER\"", national);
				Assert.Contains("Label [252 236 300 36] \"Anna\"", national);
				Assert.DoesNotContain("\"Ben\"", national);
			}
			// Ten faster Germans: the player is not on the national page, which still shows the nation's flag.
			data = PlayerRun.NewDataDir();
			string faster = string.Concat(Enumerable.Range(1, 10).Select(i => "R" + i + ",2,t:1,10000\n"));
			using (Process server = StartWithAQualifiedPlayer("zed_7", "secret7", data, out string[] args, out Task<string> log, faster))
			{
				string output = PlayerRun.Play(data, Login("zed_7", "secret7") + race, args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				string national = screens[screens.Length - 2];
				Assert.DoesNotContain("Exception", output);
				Assert.Contains("Texture [702 150 36 36] \"GER\"", national);
				Assert.DoesNotContain("\"Highlight\"", national);
			}
		}

		// From the start: the shop's booster page offers the weather forecast of the next tournament's
		// track and counts down to the one after; bought (with the debug menu's coins), the next start shows
		// the tournament's weather on it.
		[Fact]
		public void TheWeatherForecastIsOfferedCountedDownAndOnceBoughtShowsTheWeather()
		{
			string data = PlayerRun.NewDataDir();
			using (Process server = StartWithAQualifiedPlayer("zed_6", "secret6", data, out string[] args, out Task<string> log))
			{
				// The debug tools flag as well, for the coins.
				File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), "<ApplicationSettings><GsRuntimeFlags><boolean>true</boolean><boolean>false</boolean><boolean>true</boolean><boolean>true</boolean></GsRuntimeFlags></ApplicationSettings>");
				string output = PlayerRun.Play(data, Login("zed_6", "secret6") + ";key F1;frames 5;tap 110 95;frames 5;tap 170 30;frames 5;key F1;frames 5"
					+ ";tap 512 405" + Waits(5) + ";tap 822 105" + Waits(5) + ";tap 582 395;frames 30;tap 362 594" + Waits(5), args);
				string next = PlayerRun.Play(data, "frames 900" + Waits(5) + ";tap 512 405" + Waits(5) + ";tap 822 105" + Waits(5), args);
				server.Kill();
				string offered = output.Substring(output.IndexOf("tap 822 105")).Split("ok screen")[4];
				Assert.Contains("Label [372 275 280 30] \"Weather forecast Track1\"", offered);
				Assert.Contains("Label [372 370 130 40] \"100\"", offered);
				Assert.Contains("Button [512 370 140 50] \"Buy\"", offered);
				Assert.Contains("Label [672 275 280 30] \"Weather forecast Track4\"", offered);
				Assert.Matches("Label \\[812 200 140 30\\] \"Available in \\d+d \\d\\dh \\d\\dm \\d\\ds\"", offered);
				Assert.Contains("WeatherTrack1,1,", log.Result);
				string owned = next.Substring(next.IndexOf("tap 822 105")).Split("ok screen")[4];
				Assert.Contains("Label [372 370 280 30] \"Snow\"", owned);
				Assert.DoesNotContain("Button [512 370 140 50] \"Buy\"", owned);
			}
		}

		// The local calendar (switched on in the data folder), Anna's and Ben's tournament results (and the others given), and the player,
		// from Germany, who qualified for the tournament on track 1 (snow) before: 100 cup points, as many as Anna.
		private static Process StartWithAQualifiedPlayer(string nick, string secret, string data, out string[] args, out Task<string> log, string others = "")
		{
			string results = Path.Combine(PlayerRun.NewDataDir(), "results.txt");
			File.WriteAllText(results, "Anna,2,t:1,91234\nBen,1,t:1,93456\n" + others);
			File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), "<ApplicationSettings><GsRuntimeFlags><boolean>true</boolean><boolean>false</boolean><boolean>true</boolean></GsRuntimeFlags></ApplicationSettings>");
			string calendar = Path.Combine(PlayerRun.Root, "Assets", "Resources", "activetracks.xml");
			Process server = AccountTests.StartServer(out args, out log, "--tournaments \"" + calendar + "\" --results " + results);
			using (Wire wire = new Wire(args[0]))
			{
				string password = Client.Logger.GetMd5Hash(secret);
				wire.Call("register", "nickname", nick, "password", password, "location", "2");
				wire.Send(new JsonObject { ["t"] = "login", ["nick"] = nick, ["password"] = password });
				wire.Call("sendresult", "credit", (string)wire.Call("credits", "trackid", "1", "weather", "4", "gamemode", "0")["results"][0], "time", "96000", "race", "r");
			}
			return server;
		}

		// From the main menu's profile button: log in, wait for the profile's cup ranks, back to the menu.
		private static string Login(string nick, string password)
		{
			return "frames 900;tap 40 40;frames 5;tap 100 305;frames 5;" + AccountTests.Login(nick, password) + Waits(20) + ";tap 100 728;frames 30";
		}

		// Frames to let the server answer, a screen after each 30 (so a run under load still gets there).
		private static string Waits(int count)
		{
			return string.Concat(Enumerable.Repeat(";frames 30;screen", count));
		}

		// One connection to the server stand-in: one JSON line a message, one answer line per command.
		internal sealed class Wire : IDisposable
		{
			private readonly TcpClient client;
			private readonly StreamReader reader;
			private readonly StreamWriter writer;

			public Wire(string serverArgument)
			{
				string[] address = serverArgument.Substring("-server ".Length).Split(':');
				client = new TcpClient(address[0], int.Parse(address[1]));
				reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
				writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
			}

			public JsonObject Send(JsonObject frame)
			{
				writer.WriteLine(frame.ToJsonString());
				return JsonNode.Parse(reader.ReadLine()).AsObject();
			}

			public JsonObject Call(string command, params string[] pairs)
			{
				JsonArray parameters = new JsonArray();
				for (int i = 0; i < pairs.Length; i += 2)
				{
					parameters.Add(new JsonArray(pairs[i], pairs[i + 1]));
				}
				return Send(new JsonObject { ["t"] = "batch", ["id"] = 1, ["commands"] = new JsonArray(new JsonObject { ["cmd"] = command, ["params"] = parameters }) });
			}

			public void Dispose()
			{
				client.Dispose();
			}
		}
	}
}
