using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AchievementsAndAds;
using Game2;
using Ghosts;
using J;
using Magic.Game.Common.User;
using Xunit;

namespace Game.Tests
{
	// The rules the race rests on (replays, ski settings, times, gates), through the game's own code.
	public class RacingTests
	{
		// From the main menu: Play, Practice, Start on Track1, to its race start menu.
		private const string Practice = "frames 900;tap 512 290;frames 60;tap 512 540;frames 120;tap -808 585;frames 300";

		// The local track calendar (the runtime flags DevMode and DevModeUseLocalTrackActivationXml), for the track lists.
		internal static string DataWithLocalCalendar()
		{
			string data = PlayerRun.NewDataDir();
			File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), "<ApplicationSettings><GsRuntimeFlags><boolean>true</boolean><boolean>false</boolean><boolean>true</boolean></GsRuntimeFlags></ApplicationSettings>");
			return data;
		}

		// From the start: Practice, Track1's Start, the start menu's Start, Space; paused
		// on the way and resumed, the race ends in the time the physics gives, then the summary, the training ranking
		// and the replay of the run.
		[Fact]
		public void APracticeRaceFromTheStartPausesFinishesRanksAndReplays()
		{
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log))
			{
				string output = PlayerRun.Play(DataWithLocalCalendar(), Practice
					+ ";tap 512 350;frames 300;key Space;frames 200;key Escape;frames 60;screen;tap 512 120;frames 60;screen;frames 640;screen;frames 120"
					+ ";tap 512 640;frames 30;tap 717 100;frames 60;screen;tap 592 728;frames 300;screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("\"Resume\"", screens[0]);
				Assert.Contains("\"Quit race\"", screens[0]);
				Assert.DoesNotContain("\"Surrender\"", screens[0]);
				Assert.DoesNotContain("\"Resume\"", screens[1]);
				Assert.Contains("\"New training best!\"", screens[2]);
				Assert.Contains("Label [132 190 370 36] \"0:18.414\"", screens[2]);
				Assert.Contains("\"Training Track1\"", screens[3]);
				Assert.Matches("\"Guest\"\\s+Label [^\\n]*\\s+Label \\[692 200 200 36\\] \"0:18.414\"", screens[3]);
				// The replay runs the recorded keys at the replay speed shown.
				Assert.Contains("\"1x\"", screens[4]);
				Assert.DoesNotMatch("(?m)^Exception", output);
			}
		}

		// From the start: the ski setup's sliders run 0 to 100, a tap on Grip at 80 % sets it to 80 and the others
		// make up the 100; while the panel is open the start menu's buttons under it are hidden, so a tap on the Carve slider
		// (over Start) sets Carve and starts no race; Back closes the panel and shows them again.
		[Fact]
		public void TheSkiSetupPanelsSlidersSetTheirValuesAndTheStartUnderThemTakesNoTap()
		{
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log))
			{
				string output = PlayerRun.Play(DataWithLocalCalendar(), Practice
					+ ";tap 512 450;frames 30;tap 608 250;frames 30;screen;tap 608 340;frames 60;screen;key Escape;frames 30;screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("Label [752 230 160 40] \"80\"", screens[0]);
				Assert.Contains("\"Total 100 of 100\"", screens[0]);
				Assert.DoesNotContain("\"Start\"", screens[0]);
				Assert.Contains("Label [752 320 160 40] \"80\"", screens[1]);
				Assert.Contains("Button [362 300 300 100] \"Start\"", screens[2]);
			}
		}

		// From the start: a practice race steered left finishes in 0:27.901; its Replay reads the recorded keys
		// from the start again, not from where the live race left them, and ends at that time without the result's tabs, and
		// one Back, pressed as the menu comes up, reaches the start menu; the ghost panel's "Watch my best run" replays
		// it with only the race HUD drawn, to the same time; the profile shows the race's distance and top speed.
		[Fact]
		public void ASteeredRacesReplayEndsAtItsTimeAndTheProfileShowsItsDistanceAndTopSpeed()
		{
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log))
			{
				string output = PlayerRun.Play(DataWithLocalCalendar(), Practice
					+ ";tap 512 350;frames 300;key Space;frames 100;hold LeftArrow 20;frames 1500;tap 512 640;frames 30;tap 592 728;frames 960;screen"
					+ ";tap 88 728;frames 5;screen"
					+ ";frames 60;tap 512 530;frames 30;tap 512 230;frames 300;screen;frames 560;screen;frames 300;tap 40 40;frames 30;screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("\"Guest:     0:27.901\"", screens[0]);
				Assert.DoesNotContain("Summary", screens[0]);
				Assert.Contains("Button [362 300 300 100] \"Start\"", screens[1]);
				Assert.DoesNotContain("Button [", screens[2]);
				Assert.Contains("\"Guest:     0:27.901\"", screens[3]);
				Assert.Matches("\"Distance\"\\s+Label [^\\n]*\"0\\.[1-9]\\d km\"\\s+Label [^\\n]*\\s+Label [^\\n]*\"1\\d\\d\\.\\d\\d km/h\"", screens[4]);
			}
		}

		// In the World Cup from the start (the local calendar, the server holding its tournaments): a new
		// player races Track2's qualifying and qualifies; at the next start Track2's Start opens its tournament with the
		// tournament message, and the result goes to the server and comes back in the tournament's ranking.
		[Fact]
		public void AWorldCupQualifyingQualifiesForTheTournamentWhoseResultComesBackRanked()
		{
			const string Race = ";tap 512 350;frames 900;key Space;frames 1500";
			string data = DataWithLocalCalendar();
			string calendar = Path.Combine(PlayerRun.Root, "Assets", "Resources", "activetracks.xml");
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log, "--tournaments \"" + calendar + "\""))
			{
				PlayerRun.Play(data, AccountTests.OpenSignup + ";" + AccountTests.Register("cup_1", "secret1")
					+ ";key Escape;frames 30;tap 512 290;frames 60;tap 1112 540;frames 900;tap -108 585;frames 600" + Race, args);
				string tournament = PlayerRun.Play(data, "frames 900;tap 512 290;frames 60;tap 1112 540;frames 900;tap 692 585;frames 600;screen;key Escape;frames 5" + Race
					+ ";tap 512 640;frames 30;tap 717 100;frames 60;screen", args);
				server.Kill();
				string[] screens = tournament.Split("ok screen");
				Assert.Contains("\"Tournament on Track2\"", screens[0]);
				Assert.Contains("\"Tournament Track2\"", screens[1]);
				Assert.Matches("\"cup_1\"\\s+Label [^\\n]*\\s+Label \\[692 200 200 36\\] \"0:18.414\"", screens[1]);
				Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(log.Result, "^sendresult", System.Text.RegularExpressions.RegexOptions.Multiline).Count);
			}
		}

		// From the start: a World Cup race whose credit (10 s on the server) runs out during the race is disqualified;
		// the screen names the reason, Back returns to the race start menu.
		[Fact]
		public void ARaceWhoseCreditRunsOutIsDisqualified()
		{
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log, "--credit-seconds 10"))
			{
				string output = PlayerRun.Play(DataWithLocalCalendar(), AccountTests.OpenSignup + ";" + AccountTests.Register("late_1", "secret1")
					+ ";key Escape;frames 30;tap 512 290;frames 60;tap 1112 540;frames 900;tap -108 585;frames 600;tap 512 350;frames 900"
					+ ";key Space;frames 600;screen;tap 88 728;frames 300;screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("\"Disqualified: the time for this race ran out.\"", screens[0]);
				Assert.Contains("Button [362 300 300 100] \"Start\"", screens[1]);
			}
		}

		// The gates from the start: steering left after the start and only partly back in Track2's World Cup qualifying
		// drifts past its gates (a miss is not retried), so at the finish the race is disqualified and no result goes to the server.
		[Fact]
		public void AQualifyingThatMissesAGateIsDisqualifiedAtTheFinish()
		{
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log))
			{
				string output = PlayerRun.Play(DataWithLocalCalendar(), AccountTests.OpenSignup + ";" + AccountTests.Register("gate_1", "secret1")
					+ ";key Escape;frames 30;tap 512 290;frames 60;tap 1112 540;frames 900;tap -108 585;frames 600;tap 512 350;frames 900"
					+ ";key Space;frames 95;hold LeftArrow 3;hold RightArrow 2;frames 1500;screen", args);
				server.Kill();
				Assert.Contains("\"Disqualified: you missed a gate.\"", output);
				Assert.DoesNotMatch("(?m)^sendresult", log.Result);
			}
		}

		// The control settings from the start: the start menu's Settings, the controls page (swiped to), the scheme
		// arrows; the race steers by the scheme saved in the profile: a tilt steers the first scheme (tilt, automatic),
		// not the on-screen buttons two schemes on.
		[Fact]
		public void TheControlSchemePickedInTheSettingsSteersTheRace()
		{
			const string Race = ";tap 512 350;frames 300;key Space;frames 100;tilt 0.3 0 -0.95;frames 60;tilt 0 0 -1;frames 800;screen";
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log))
			{
				string tilt = PlayerRun.Play(DataWithLocalCalendar(), Practice + Race, args);
				string data = DataWithLocalCalendar();
				string buttons = PlayerRun.Play(data, Practice + ";tap 918 728;frames 30;drag 900 300 300 300;frames 30;tap 702 230;frames 30;tap 702 230;frames 30;tap 100 728;frames 30" + Race, args);
				server.Kill();
				Assert.Matches("\"Guest: +0:[23]\\d\\.\\d{3}\"", tilt);
				Assert.Contains("\"0:18.414", buttons);
				Assert.Contains("CurrentScheme:Digital", File.ReadAllText(Path.Combine(data, "Profiles.xml")));
			}
		}

		// From the start: Track3, bought for 250 of the starting coins, is a parallel track, raced once a lane; after
		// the first round the round-finished screen shows the guest's name and time, Next round races the second lane, the race time is both.
		[Fact]
		public void AParallelTrackIsRacedOnceALaneWithTheRoundFinishedScreenBetween()
		{
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log))
			{
				string output = PlayerRun.Play(DataWithLocalCalendar(), "frames 900;tap 512 290;frames 60;tap 512 540;frames 120;tap 792 585;frames 60;tap 362 594"
					+ ";frames 300;tap -108 585;frames 300;tap 512 350;frames 300;key Space;frames 900;screen;tap 512 420;frames 1200;tap 512 640;frames 30;tap 717 100;frames 60;screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("Label [312 200 400 40] \"Guest\"", screens[0]);
				Assert.Contains("Label [312 250 400 40] \"0:18.414\"", screens[0]);
				Assert.Contains("\"Next round\"", screens[0]);
				Assert.Contains("\"Training Track3\"", screens[1]);
				Assert.Contains("Label [692 200 200 36] \"0:36.828\"", screens[1]);
			}
		}

		// Each mini mode runs a straight run (no keys) to its finish through the physics, as the validation
		// replays a race sent with that mode: the modes racing down the track score its time; time attack scores how long
		// its countdown (14 s, grown at each checkpoint by a bonus shrinking per lap, none on the second) lasts.
		[Theory]
		[InlineData(GameMode.MINIMODE_ROWDY, 18414)]
		[InlineData(GameMode.MINIMODE_EXTREMEICE, 18414)]
		[InlineData(GameMode.MINIMODE_TIMEATTACK, 31678)]
		[InlineData(GameMode.MINIMODE_ARCADE, 18414)]
		[InlineData(GameMode.MINIMODE_EXTREME, 18414)]
		public void EachMiniModeRunsToItsFinishAndScores(GameMode mode, int time)
		{
			SkiSettings ski = new SkiSettings(mode, "Track1", Weather.SUN, SkiSettings.Preset.CLASSIC);
			RaceGameData race = new RaceGameData(App.Ui.RaceData.DataType.DATATYPE_QUALIFYING, 0, new App.Ui.EntrantInfo { Name = "bob" }, null, ski, mode);
			race.Rounds.Add(new RoundData { FinalTime = time });
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log, "--admin admin:secret"))
			{
				using (CompetitionTests.Wire wire = new CompetitionTests.Wire(args[0]))
				{
					wire.Call("register", "nickname", "bob", "password", "pw");
					wire.Send(new System.Text.Json.Nodes.JsonObject { ["t"] = "login", ["nick"] = "bob", ["password"] = "pw" });
					string credit = (string)wire.Call("credits", "trackid", "1", "weather", "0", "gamemode", ((int)mode).ToString())["results"][0];
					wire.Call("sendresult", "credit", credit, "time", time.ToString(), "race", race.CreateSerializedString());
				}
				string output = PlayerRun.Play(PlayerRun.NewDataDir(), "frames 1500", "--set StartMode=ModeGameValidation " + string.Join(" ", args),
					"-batchmode -trackname Track1 -weather 0 -gamemode " + (int)mode + " -armed 1 -adminuser admin -adminpass secret");
				server.Kill();
				Assert.True(System.Text.RegularExpressions.Regex.IsMatch(log.Result, "checked game \\d+ of bob: rank 2"), output);
			}
		}

		private static KeyEventStream Keys(params int[] frameKeyValue)
		{
			KeyEventStream keys = new KeyEventStream();
			for (int i = 0; i < frameKeyValue.Length; i += 3)
			{
				keys.AddKeyEvent(frameKeyValue[i], frameKeyValue[i + 1], frameKeyValue[i + 2]);
			}
			return keys;
		}

		[Fact]
		public void KeyEventStreamSlicesHalfOpenMergesInOrderAndTrimsWithTheEndMarker()
		{
			KeyEventStream keys = Keys(10, 0, 1000, 14, 4, -1000, 20, 4, 0, 30, 0, 0);
			Assert.Equal(new[] { 10, 4 }, keys.GetKeyEventList().Take(2).Select(e => e.FrameDelta));

			KeyEventStream slice = keys.Slice(14, 30);
			Assert.Equal(new[] { 14, 20 }, slice.GetKeyEventList().Select(e => e.Frame));
			Assert.Equal(14, slice.GetKeyEventList()[0].FrameDelta);

			KeyEventStream later = Keys(40, 1, 500);
			keys.Merge(ref later);
			Assert.Equal(new[] { 10, 14, 20, 30, 40 }, keys.GetKeyEventList().Select(e => e.Frame));

			int key, value;
			Assert.True(keys.ReadKeyEvent(10, out key, out value));
			Assert.Equal(1000, value);
			Assert.False(keys.ReadKeyEvent(12, out key, out value));

			// A rewind to frame 20 drops what follows and closes the stream with the 255 marker pair.
			keys.SeekFrame(20);
			Assert.Equal(new[] { 10, 14, 14, 14 }, keys.GetKeyEventList().Select(e => e.Frame));
			Assert.Equal(new[] { 255, 255 }, keys.GetKeyEventList().Skip(2).Select(e => e.Key));
		}

		[Fact]
		public void RaceDataRoundTripKeepsItsKeysSkiSettingsAndAvatarAndRejectsBadData()
		{
			SkiSettings ski = new SkiSettings(GameMode.DEFAULT, "Track1", Weather.SUN, SkiSettings.Preset.CLASSIC);
			RaceGameData race = new RaceGameData(App.Ui.RaceData.DataType.DATATYPE_QUALIFYING, 0, new App.Ui.EntrantInfo { Name = "racer" }, new Ghosts.AvatarCustomization { Flag = 7 }, ski, GameMode.DEFAULT);
			race.Rounds.Add(new RoundData { KeyEvents = Keys(0, 0, 1000, 120, 4, -1000) });

			RaceGameData back;
			Assert.True(RaceGameData.TryLoad(race.CreateSerializedString(), out back));
			Assert.True(back.GetTrack().MatchesSettings(ski));
			Assert.Equal("racer", back.Player.Name);
			Assert.Equal(7, ((Ghosts.AvatarCustomization)back.TimeInfo).Flag);
			Assert.Equal(new[] { 0, 120 }, back.GetCurrentRound().KeyEvents.GetKeyEventList().Select(e => e.Frame));

			Assert.False(RaceGameData.TryLoad("not base64!", out back));
			Assert.False(RaceGameData.TryLoad(string.Empty, out back));
		}

		[Fact]
		public void SkiSetupIsThreePartsNotBelowZeroSummingToAtMostAHundredForItsRace()
		{
			SkiSettings ski = new SkiSettings(GameMode.DEFAULT, "Track1", Weather.SUN, SkiSettings.Preset.BEGINNER);
			Assert.True(ski.IsValidFor(GameMode.DEFAULT, "Track1", Weather.SUN));
			Assert.False(ski.IsValidFor(GameMode.DEFAULT, "Track1", Weather.SNOW));

			ski.Jump += 5;
			Assert.False(ski.IsValidFor(GameMode.DEFAULT, "Track1", Weather.SUN));
			ski.Speed = -5;
			ski.Jump = 60;
			Assert.False(ski.IsValidFor(GameMode.DEFAULT, "Track1", Weather.SUN));

			SkiSettings ice = new SkiSettings(GameMode.MINIMODE_EXTREMEICE, "Track1", Weather.SNOW, SkiSettings.Preset.BEGINNER);
			ice.ApplyDefaultPreset();
			Assert.Equal(new[] { 25, 75, 0 }, new[] { ice.Speed, ice.Jump, ice.Trick });
		}

		[Fact]
		public void LapTimesShowMinutesSignsAndTenths()
		{
			Assert.Equal("1:15.500", ModeGameRace.FormatLapTime(75500));
			Assert.Equal("0:05.000", ModeGameRace.FormatLapTime(5000));
			Assert.Equal("-1:15.500", ModeGameRace.FormatLapTimeSigned(-75500));
			Assert.Equal("+1.500", ModeGameRace.FormatLapTimeSigned(1500));
			Assert.Equal("+0.000", ModeGameRace.FormatLapTimeSigned(0));
			Assert.Equal("1:15.5", ModeGameRace.FormatLapTimeShort(75560));
		}
	}
}
