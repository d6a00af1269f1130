using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Api.Requests;
using Caching;
using Data.Models;
using Magic.Game.Common.User;
using Xunit;

namespace Game.Tests
{
	// The duel hub, the friend duel list, a new challenge and the duel race, run from the player's start with the server stand-in.
	public class DuelTests
	{
		private const string DevFlags = "<ApplicationSettings><GsRuntimeFlags><boolean>true</boolean><boolean>false</boolean><boolean>true</boolean></GsRuntimeFlags></ApplicationSettings>";

		// The server's duel slots turn through the game's weathers with the day: track + day picks Ice, Sunny or Snow.
		private static string SlotWeather(int track)
		{
			return new[] { "Ice", "Sunny", "Snow" }[(track + System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 86400000) % 3];
		}

		// Play, then the "Friend Duel" card's Play button: the hub opens the online gate, syncs the duel tracks and lists the friend duels;
		// Players asks for a nickname, and the player's own is refused.
		[Fact]
		public void FriendDuelOpensFromTheModeCardAndRefusesAChallengeToOneself()
		{
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log))
			{
				string data = PlayerRun.NewDataDir();
				PlayerRun.Play(data, AccountTests.OpenSignup + ";" + AccountTests.Register("duelist_1", "secret1"), args);
				string output = PlayerRun.Play(data, "frames 900;tap 512 290;frames 30;tap 2312 540;frames 900;screen"
					+ ";tap 667 645;frames 20;click 412 225;type duelist_1;frames 2;tap 720 225;frames 10;screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("\"Players\"", screens[0]);
				Assert.Contains("\"Friends\"", screens[0]);
				Assert.Contains("You cannot challenge yourself.", screens[1]);
				Assert.Matches("setproperty(.|\n)*getfriendduels(.|\n)*friendgroup", log.Result);
				Assert.DoesNotContain("searchplayers", log.Result);
			}
		}

		// A challenges B on the first track card and races it; B accepts from its friend duel list and races the same track in the
		// same time: the server gives the tie to B as the client's replay rule does, B's Duel tab shows B's own side with its win and
		// A's watch list marks the replay lost. A watches B's replay from the friend line; A's next challenge, from that
		// line, is surrendered on its start screen: it goes to B.
		// B's second installation, its list loaded before B took the duel, accepts it again: the server refuses, the player reads why
		// and drops the invitation. Each start screen shows the opponent's level from the duel's answer.
		[Fact]
		public void AChallengeIsRacedByBothPlayersAndTheServerNamesTheWinner()
		{
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log))
			{
				string a = PlayerRun.NewDataDir(), b = PlayerRun.NewDataDir(), b2 = PlayerRun.NewDataDir();
				File.WriteAllText(Path.Combine(a, "ApplicationSettings.xml"), DevFlags);
				File.WriteAllText(Path.Combine(b, "ApplicationSettings.xml"), DevFlags);
				File.WriteAllText(Path.Combine(b2, "ApplicationSettings.xml"), DevFlags);
				string hub = "frames 900;tap 512 290;frames 30;tap 2312 540;frames 900";
				Task registerA = Task.Run(() => PlayerRun.Play(a, "frames 300;" + AccountTests.OpenSignup + ";" + AccountTests.Register("racer_a", "secret1"), args));
				PlayerRun.Play(b, "frames 300;" + AccountTests.OpenSignup + ";" + AccountTests.Register("racer_b", "secret2"), args);
				PlayerRun.Play(b, hub, args);
				registerA.Wait();
				Task loginB2 = Task.Run(() => PlayerRun.Play(b2, AccountTests.OpenSignup + ";" + AccountTests.Login("racer_b", "secret2"), args));
				string race = ";tap 512 350;frames 300;key Space;frames 1200;screen";
				string challenger = PlayerRun.Play(a, hub + ";tap 667 645;frames 20;click 412 225;type racer_b;frames 2;tap 720 225;frames 900;screen"
					+ ";tap 257 525;frames 900;screen" + race, args);
				loginB2.Wait();
				string challenged, stale;
				using (Process other = PlayerRun.Begin(b2, args))
				{
					other.StandardInput.WriteLine((hub + ";screen").Replace(";", "\n"));
					string line;
					while ((line = other.StandardOutput.ReadLine()) != null && !line.StartsWith("ok screen"))
					{
					}
					challenged = PlayerRun.Play(b, hub + ";tap 552 140;frames 900;screen" + race + ";tap 512 640;frames 30;tap 512 640;frames 30;tap 512 100;frames 30;screen", args);
					other.StandardInput.WriteLine("tap 552 140;frames 900;screen;tap 512 454;frames 30;screen;quit".Replace(";", "\n"));
					stale = other.StandardOutput.ReadToEnd();
					other.WaitForExit();
				}
				string watch = PlayerRun.Play(a, hub + ";tap 732 140;frames 300;screen;tap 767 180;frames 1200;screen", args);
				string surrender = PlayerRun.Play(a, hub + ";tap 552 140;frames 900;tap 257 525;frames 900;tap 106 728;frames 30;screen;tap 392 474;frames 600;screen", args);
				server.Kill();
				string[] screens = challenger.Split("ok screen");
				Assert.Contains("Label [57 110 400 40] \"Track1, " + DuelTests.SlotWeather(1) + "\"", screens[0]);
				Assert.Contains("Button [362 300 300 100] \"Start duel\"", screens[1]);
				Assert.Contains("Label [612 100 300 40] \"racer_b\"", screens[1]);
				Assert.Contains("now racer_b races it.", screens[2]);
				Assert.Contains("Label [612 100 300 40] \"racer_a\"", challenged.Split("ok screen")[0]);
				Assert.Contains("Label [112 100 300 40] \"racer_b\"", challenged.Split("ok screen")[0]);
				Assert.Contains("Label [612 150 140 30] \"1\"", challenged.Split("ok screen")[0]);
				string time = System.Text.RegularExpressions.Regex.Match(screens[2], "Label \\[132 190 370 36\\] \"\\d:\\d\\d\\.\\d{3}").Value;
				Assert.NotEmpty(time);
				Assert.Contains(time, challenged.Split("ok screen")[1]);
				Assert.Contains("Label [572 330 300 40] \"racer_b\"", challenged.Split("ok screen")[2]);
				Assert.Contains("Label [732 380 140 30] \"1\"", challenged.Split("ok screen")[2]);
				Assert.Contains("Label [637 110 40 40] \"1 (disabled)\"", stale.Split("ok screen")[0]);
				Assert.Contains("Label [232 284 560 120] \"duel already taken\"", stale.Split("ok screen")[0]);
				Assert.DoesNotContain("Label [637 110 40 40]", stale.Split("ok screen")[1]);
				Assert.Contains("friendduel -> error 6", log.Result);
				Assert.Contains(" Track1, " + DuelTests.SlotWeather(1) + "\"", watch.Split("ok screen")[0]);
				Assert.Contains("Label [112 90 800 40] \"racer_a against racer_b\"", watch.Split("ok screen")[0]);
				Assert.Contains("Label [622 160 80 40] \"Lost\"", watch.Split("ok screen")[0]);
				Assert.Contains("Button [680 698 336 60] \"Next replay\"", watch.Split("ok screen")[1]);
				Assert.Contains("Label [292 264 440 160] \"Surrender this duel?", surrender);
				Assert.Contains("Button [8 698 160 60] \"Home\"", surrender.Split("ok screen")[1]);
				Assert.Matches("acceptduel(.|\n)*sendfriendduel(.|\n)*friendduel\n(.|\n)*duel (\\d+): racer_b wins\nsendfriendduel(.|\n)*getfriendduel\n(.|\n)*acceptduel(.|\n)*duel \\d+: racer_b wins\nsendfriendduel", log.Result);
			}
		}

		// The pending duels' error branch: with no more challenges allowed against that player, the server refuses the pending duels:
		// the player reads why over the hub, and no duel starts.
		[Fact]
		public void AChallengeOverTheMaximumIsRefusedWithItsReason()
		{
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log, "--max-challenges 0"))
			{
				string a = PlayerRun.NewDataDir();
				PlayerRun.Play(PlayerRun.NewDataDir(), AccountTests.OpenSignup + ";" + AccountTests.Register("capped_b", "secret2"), args);
				PlayerRun.Play(a, AccountTests.OpenSignup + ";" + AccountTests.Register("capped_a", "secret1"), args);
				string output = PlayerRun.Play(a, "frames 900;tap 512 290;frames 30;tap 2312 540;frames 900"
					+ ";tap 667 645;frames 20;click 412 225;type capped_b;frames 2;tap 720 225;frames 900;screen", args);
				server.Kill();
				Assert.DoesNotContain("Exception", output);
				Assert.DoesNotContain("\"Start duel\"", output);
				Assert.Contains("Label [232 284 560 120] \"too many challenges\"", output);
				Assert.Contains("\"Friends (disabled)\"", output);
				Assert.Contains("getpendingduels -> error 5", log.Result);
			}
		}

		// The Public Duel card's board, Start asks for a public duel (track, stake, the opponent's race) and loads it with both
		// players; its pause menu has Surrender; the race's time goes back with sendduel and the duel ranking lists the player, on the board with the points won.
		// The next duel comes from the second pool, time attack: its loading screen names the mode (raced in the sun) and it
		// scores the countdown's length, 31678 ms on a straight run, which loses to 40000.
		// A duel on a track the edition does not know is not started: the board stays.
		[Fact]
		public void APublicDuelIsRacedAgainstAnotherPlayersRaceAndRanked()
		{
			string results = Path.Combine(PlayerRun.NewDataDir(), "results.txt");
			File.WriteAllText(results, "ghost_1,1,q:1:2:0,60000\nghost_1,1,q:1:3:0,60000\nghost_1,1,q:1:4:0,60000\nghost_1,1,q:1:3:3,40000\n");
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log, "--duel-tracks 1:Track1,1:Track1:3 --results \"" + results + "\""))
			{
				string data = PlayerRun.NewDataDir();
				File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), DevFlags);
				PlayerRun.Play(data, "frames 300;" + AccountTests.OpenSignup + ";" + AccountTests.Register("public_1", "secret1"), args);
				string output = PlayerRun.Play(data, "frames 900;tap 512 290;frames 30;tap 3512 540;frames 900;tap 512 645;frames 900;screen"
					+ ";tap 512 350;frames 300;key Space;frames 200;key Escape;frames 60;screen;tap 512 120;frames 60;frames 1000;tap 512 640;frames 30;tap 782 100;frames 60;screen", args);
				string board = PlayerRun.Play(data, "frames 900;tap 512 290;frames 30;tap 3512 540;frames 900;screen;tap 512 645;frames 6;screen"
					+ ";frames 900;tap 512 350;frames 300;key Space;frames 1200", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("Label [612 100 300 40] \"ghost_1\"", screens[0]);
				Assert.Contains("Button [848 698 160 60] \"Surrender\"", screens[1]);
				Assert.DoesNotContain("\"Quit race\"", screens[1]);
				Assert.Contains("Label [252 200 300 36] \"public_1\"", screens[2]);
				Assert.Contains("Label [712 104 190 36] \"10\"", board);
				Assert.Matches("duelinfo(.|\n)*public duel public_1: \\d+ against ghost_1 60000, won\nsendduel\nduelranking", log.Result);
				Assert.Contains("Label [112 80 800 32] \"Time attack, Sunny\"", board);
				Assert.Contains("public duel public_1: 31678 against ghost_1 40000, lost", log.Result);
			}
			File.WriteAllText(results, "ghost_2,1,q:99:2:0,60000\nghost_2,1,q:99:3:0,60000\nghost_2,1,q:99:4:0,60000\n");
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log, "--duel-tracks 99:Nowhere --results \"" + results + "\""))
			{
				string data = PlayerRun.NewDataDir();
				File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), DevFlags);
				PlayerRun.Play(data, "frames 300;" + AccountTests.OpenSignup + ";" + AccountTests.Register("public_2", "secret1"), args);
				string output = PlayerRun.Play(data, "frames 900;tap 512 290;frames 30;tap 3512 540;frames 900;tap 512 645;frames 300;screen", args);
				server.Kill();
				Assert.Contains("duelinfo", log.Result);
				Assert.DoesNotContain("Exception", output);
				Assert.Contains("Button [362 610 300 70] \"Start\"", output);
			}
		}

		// The duel winner rule: a time race (the default mode) goes to the lower time, a points mode to the higher score,
		// a player without a result loses to one with a result, and a tie is player 1's (the challenger's) loss.
		[Theory]
		[InlineData(GameMode.DEFAULT, 41000, 42000, true)]
		[InlineData(GameMode.DEFAULT, 18416, 18416, false)]
		[InlineData(GameMode.DEFAULT, 42000, 41000, false)]
		[InlineData(GameMode.DEFAULT, 42000, 0, true)]
		[InlineData(GameMode.MINIMODE_TIMEATTACK, 900, 700, true)]
		[InlineData(GameMode.MINIMODE_TIMEATTACK, 700, 900, false)]
		public void AReplayNamesTheWinnerByTheModesRule(GameMode mode, int first, int second, bool firstWins)
		{
			DuelReplay replay = new DuelReplay { GameMode = (int)mode, Scores = new DuelPairData { Player1 = Score(first), Player2 = Score(second) } };
			Assert.Equal(firstWins, replay.HasPlayer1Won());
			Assert.False(new DuelReplay().HasPlayer1Won());
		}

		private static DuelPlayerData Score(int value)
		{
			return new DuelPlayerData { Badge = new KeyValuePair<string, int>("time_ms", value) };
		}

		// A friend duel line: id, challenger, challenged, seconds left, role, state, friend flag, status, both wins and the slot;
		// an accepted one is launched, a finished one is a replay to fetch.
		[Fact]
		public void AFriendDuelLineIsReadAndAnAcceptedDuelCountsAsLaunched()
		{
			GetFriendDuelsRequest.FriendDuelEntry waiting = new GetFriendDuelsRequest.FriendDuelEntry();
			Assert.True(waiting.Parse("(1001,racer_a,racer_b,259200,1,1,0,WAITING,2,3,4,0,1)"));
			Assert.Equal(1001, waiting.atF);
			Assert.Equal("racer_a", waiting.Opponent);
			Assert.Equal("racer_b", waiting.OpponentName);
			Assert.Equal(259200, waiting.turnDeadline);
			Assert.False(waiting.isFriend);
			Assert.False(waiting.Launched);
			Assert.Equal(new[] { 4, 0, 1 }, new[] { waiting.atf, waiting.atE, waiting.atG });
			GetFriendDuelsRequest.FriendDuelEntry accepted = new GetFriendDuelsRequest.FriendDuelEntry();
			accepted.Parse("(1002,racer_a,racer_b,100,1,2,1,ACCEPTED,0,0)");
			Assert.True(accepted.Launched);
			Assert.True(accepted.atI);
			Assert.False(accepted.IsReplay);
			GetFriendDuelsRequest.FriendDuelEntry finished = new GetFriendDuelsRequest.FriendDuelEntry();
			finished.Parse("(1003,racer_a,racer_b,0,0,3,1,FINISHED,1,0,1,0,2)");
			Assert.True(finished.IsReplay);
		}
	}
}
