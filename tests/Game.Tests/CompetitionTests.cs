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
	// Jobs 37-45: tracks, the race calendar, cups, tournaments and rankings, from the player and on the server stand-in's wire.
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

		// Job 37: the profile shows the player's cup rank and the nation's, asked for once per nickname.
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

		// One connection to the server stand-in: one JSON line a message, one answer line per command.
		private sealed class Wire : IDisposable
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
