using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// The developer's tools reached from the player's start.
	public class DeveloperToolsTests
	{
		/// <summary>
		/// Starts a server, points both the game and update server at it, plays one scripted
		/// session and returns the player's full output.
		/// </summary>
		private static string PlayWithServer(string commands, string data, params string[] args)
		{
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog))
			{
				string updateServer = "-updateserver http://" + serverArgument.Substring("-server ".Length);
				string output = PlayerRun.Play(data, commands, string.Join(" ", args), serverArgument, updateServer);
				// Disposing a Process does not end it, so the server is killed explicitly before
				// returning.
				server.Kill();
				return output;
			}
		}

		[Fact]
		public void DebugMenuOpensOnF1WithTheDebugToolsFlagAndItsFunctionsChangeWhatItPrints()
		{
			// The local settings switch the fourth runtime flag, DebugTools, on.
			string data = PlayerRun.NewDataDir();
			System.IO.File.WriteAllText(System.IO.Path.Combine(data, "ApplicationSettings.xml"), "<ApplicationSettings><GsRuntimeFlags>"
				+ "<boolean>false</boolean><boolean>false</boolean><boolean>false</boolean><boolean>true</boolean></GsRuntimeFlags></ApplicationSettings>");
			// F1, Functions, Print Inventory, Add 60k Coins, Print Inventory, Level Up! and its screen's OK, back, Console.
			string output = PlayWithServer("frames 300;key F1;frames 3;tap 100 95;frames 3;tap 100 95;frames 3;tap 180 35;frames 3;tap 100 95;frames 3;screen;tap 310 215;frames 5;tap 512 640;frames 5;key Escape;frames 3;tap 180 35;frames 3;screen", data);
			// Text after the last "ok frames 3" acknowledgement holds only the final console
			// screen; a missing marker makes Substring throw.
			string console = output.Substring(output.LastIndexOf("ok frames 3"));
			int before = console.IndexOf("----- Inventory -----");
			// If the first header is missing, before is -1 and after is -1 too, so the next
			// assertion fails on before >= 0.
			int after = console.IndexOf("----- Inventory -----", before + 1);
			Assert.True(after > before && before >= 0, output);
			// The 60000 coin entry must be absent between the two prints and present after the
			// second, placing Add 60k Coins between them.
			Assert.DoesNotContain("Key = c Value = 60000", console.Substring(before, after - before));
			Assert.Contains("Key = c Value = 60000", console.Substring(after));
			// Level Up! raises the top bar's level by one.
			string[] screens = output.Split("ok screen");
			// Screen dumps precede their "ok screen" acknowledgement, so screens[0] is the first
			// dump; the regex takes the digits of the label at that rectangle.
			int level = int.Parse(System.Text.RegularExpressions.Regex.Match(screens[0], "Label \\[152 40 40 24\\] \"(\\d+)\"").Groups[1].Value);
			// The level is formatted with two digits, so a level of 7 must appear as "08".
			Assert.Contains("Label [152 40 40 24] \"" + (level + 1).ToString("00"), console);
			Assert.DoesNotContain("Exception", output);

			// Outside the editor, without the flag, F1 opens nothing.
			Assert.DoesNotContain("\"Functions\"", PlayWithServer("frames 300;key F1;frames 3;screen", PlayerRun.NewDataDir()));
		}

		[Fact]
		public void RunCheckChecksTheServersThenItsScriptedStepsDriveTheMenus()
		{
			// The -runcheck argument runs the scripted checks for 1500 frames with no player
			// input.
			string output = PlayWithServer("frames 1500", PlayerRun.NewDataDir(), "-runcheck");
			Assert.True(output.Contains("RunCheck step 1 done: No State found: check server availability"), output);
			Assert.Contains("RunCheck step 12 done: IabManager: add whm to inventory", output);
			// The options screen's buttons, then back to the main menu.
			Assert.Contains("RunCheck step 20 done: StateGameOptions: clicking vibration button", output);
			Assert.Contains("RunCheck step 25 done: StateGameMenuMain: clicking back button, back to main menu", output);
		}

		[Fact]
		public void AnAdminInventoryChangeAppliedAtTheStartEndsOnAMessageWhoseOkLetsTheMenuGoOn()
		{
			// The extra server argument queues an inventory change to be applied at the player's
			// next start.
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog, "--inventory-modification c,275,BooGreen,1,"))
			{
				string data = PlayerRun.NewDataDir();
				string updateServer = "-updateserver http://" + serverArgument.Substring("-server ".Length);
				// Tap 317 454 lands inside the OK button at 232..402 by 424..484 asserted below.
				string output = PlayerRun.Play(data, "frames 900;screen;tap 317 454;frames 300;screen", serverArgument, updateServer);
				// The change counts once on both sides, also at the next start.
				string next = PlayerRun.Play(data, "frames 900;screen", serverArgument, updateServer);
				// Task.Result blocks until the log task completes, so the server is killed before
				// the log is read.
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("\"Your items have been updated.\"", screens[0]);
				Assert.Contains("Button [232 424 170 60] \"OK\"", screens[0]);
				Assert.DoesNotContain("Your items", screens[1]);
				Assert.Contains("Button [312 240 400 100] \"Play\"", screens[1]);
				Assert.Contains("Label [788 24 120 32] \"775\"", screens[1]);
				Assert.Contains("Label [788 24 120 32] \"775\"", next);
				// The last server log line starting "inventory " must end with the updated entry.
				Assert.EndsWith("c,775,BooGreen,1,", serverLog.Result.Split("\n").Last(l => l.StartsWith("inventory ")));
			}
		}

		/// <summary>
		/// Its Evaluate never reports success or failure, so only the base class's timeout can end
		/// the action; Evaluations counts the calls.
		/// </summary>
		private sealed class NeverDone : Testing.TestAction
		{
			public int Evaluations;

			public NeverDone(float timeout) : base(null, timeout, "never")
			{
			}

			protected override void Evaluate(out bool DoSuccess, out bool DoFailure, Testing.jM TRACE)
			{
				Evaluations++;
				DoSuccess = DoFailure = false;
			}
		}

		// A check is first evaluated half a second after its start and ends at its timeout: failed, or done when so marked.
		[Fact]
		public void TestActionWaitsHalfASecondThenTimesOutAsFailureUnlessMarkedComplete()
		{
			// Runs the same schedule once for each CompleteOnTimeout value.
			foreach (bool completeOnTimeout in new[] { false, true })
			{
				NeverDone check = new NeverDone(2f) { CompleteOnTimeout = completeOnTimeout };
				bool success = false;
				bool failure = false;
				int frames = 0;
				// The 200-frame cap ends the loop even if the timeout never fires.
				for (; !success && !failure && frames < 200; frames++)
				{
					check.Check(out success, out failure, new Testing.jM());
					// Ten frames are still inside the half-second wait, so nothing has been
					// evaluated yet.
					if (frames == 10)
					{
						Assert.Equal(0, check.Evaluations);
					}
					// Advances the frame clock after each check so the waits can elapse.
					UnityEngine.PlayerLoopHost.RunFrame();
				}
				Assert.Equal(completeOnTimeout, success);
				Assert.Equal(!completeOnTimeout, failure);
				// The ranges assume about 30 frames per simulated second: the 2 s timeout ends
				// after 60 to 64 frames.
				Assert.InRange(frames, 60, 64);
				// About 15 frames of half-second wait, subtracted from roughly 60, leaves 44 to 47
				// evaluations.
				Assert.InRange(check.Evaluations, 44, 47);
			}
		}

		[Fact]
		public void BuildProfileReadsItsIniFileSavesItBackAndSetsTheLocalSettings()
		{
			string path = System.IO.Path.Combine(PlayerRun.NewDataDir(), "Release.txt");
			// The text includes a key before any section, a line without "=", and a value
			// containing "=".
			System.IO.File.WriteAllText(path, "package=root\n[General]\nplatform = Android\npackage = game\nGameServer = 2\n[Build]\nobfuscate = True\nobfuscatetype = 3\nnot a setting\nversionpath = a=b\n"
				+ "[Debug]\nsimulatenetworkdelay = 1.5\n[UnchangedBundles]\ntracks = True\n[RuntimeFlags]\nDebugTools = True\n");
			BuildConfiguration.BuildConfigFile file = new BuildConfiguration.BuildConfigFile(path);
			// The key before any section is found under "ROOT", and the mixed-case "Package" still
			// matches it.
			Assert.Equal("root", file.GetValue("ROOT", "Package"));
			// The value "a=b" reads as null.
			Assert.Null(file.GetValue("build", "versionpath"));

			BuildConfiguration.BuildProfile profile = new BuildConfiguration.BuildProfile(path);
			Assert.Equal(MagicBuildTarget.Android, profile.Platform);
			Assert.Equal("game", profile.PackageName);
			Assert.Equal(2, profile.GameServer);
			Assert.True(profile.Obfuscate);
			// Keys of the UnchangedBundles section come back upper-cased.
			Assert.Equal(new[] { "TRACKS" }, profile.UnchangedBundles);
			Assert.True(profile.GetRuntimeFlag("DebugTools"));
			// A key the file leaves out reads as false, whatever the field's default.
			Assert.False(profile.EnableUpdateManager);

			// Save writes the profile back to the same path; the reread below shows the values
			// survive.
			profile.Save(false);
			BuildConfiguration.BuildProfile reread = new BuildConfiguration.BuildProfile(path);
			Assert.Equal(1.5f, reread.SimulateNetworkDelay);
			Assert.Equal(3, reread.ObfuscationType);
			Assert.Equal("Release", reread.GetProfileName());
			// With the second argument true, the name comes from the given path, which is not an
			// existing file here.
			Assert.Equal("Release", new BuildConfiguration.BuildProfile("profiles.d/Release", true).GetProfileName());

			XmlLocalSettingsDialogApp settings = new XmlLocalSettingsDialogApp();
			// RuntimeFlags sets DebugTools, and DevMode, absent from the file, stays false.
			settings.ApplyBuildSettings(reread, reread.FlagGroupIndices);
			Assert.True(settings.Settings.BsBuildObfuscate);
			Assert.True(settings.Settings.GsRuntimeFlags[(int)RuntimeFlags.FeatureToggles.DebugTools]);
			Assert.False(settings.Settings.GsRuntimeFlags[(int)RuntimeFlags.FeatureToggles.DevMode]);
			Assert.Equal(1.5f, settings.GsSimulateNetworkDelay);
		}

		[Fact]
		public void XmlToolsRoundTripsDynamicTypesAndSkipsUnknownOnes()
		{
			// Quality holds a derived type, so the serializer has to record which one.
			XmlAppSectionDeviceQuality section = new XmlAppSectionDeviceQuality
			{
				Specs = new[] { new XmlAppQualityBySpecs { Cpu = "X64", Quality = new XmlGameQuality { Level = 2, UseLowMaterial = 1 } } }
			};
			string xml = XmlTools.SaveXml(section);
			Assert.Contains("xsi:type=\"GameQuality\"", xml);
			XmlGameQuality quality = Assert.IsType<XmlGameQuality>(((XmlAppSectionDeviceQuality)XmlTools.LoadXmlFromString(xml)).Specs[0].Quality);
			Assert.Equal(2, quality.Level);
			Assert.Equal(1, quality.UseLowMaterial);

			// Renaming the type to one the loader does not know still loads the section: Cpu
			// survives and Quality is null.
			XmlAppSectionDeviceQuality unknown = (XmlAppSectionDeviceQuality)XmlTools.LoadXmlFromString(xml.Replace("GameQuality", "NoSuchQuality"));
			Assert.Equal("X64", unknown.Specs[0].Cpu);
			Assert.Null(unknown.Specs[0].Quality);
		}

		[Fact]
		public void ValidationModeLogsInAsAdminChecksTheStoredRaceAndSendsItsVerdict()
		{
			// A qualifying result another player sent on track 1, sun, default mode, without race data.
			string results = System.IO.Path.Combine(PlayerRun.NewDataDir(), "results.txt");
			System.IO.File.WriteAllText(results, "bob,1,q:1:0:0,83500\n");
			// The server gets admin credentials and the results file as its unchecked game.
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog, "--admin admin:secret --results \"" + results + "\""))
			{
				string output = PlayerRun.Play(PlayerRun.NewDataDir(), "frames 600", "--set StartMode=ModeGameValidation", serverArgument,
					"-updateserver http://" + serverArgument.Substring("-server ".Length), "-batchmode -trackname Track1 -weather 0 -gamemode 0 -armed 1 -adminuser admin -adminpass secret");
				server.Kill();
				Assert.Contains("login admin: ok", serverLog.Result);
				// The stored line carries no race data, so the empty string fails to parse and the
				// game is disqualified.
				Assert.Contains("could not parse racedata '', disqualifying", output);
				// The verdict went once, and the polls after it found nothing unchecked.
				Assert.Single(System.Text.RegularExpressions.Regex.Matches(serverLog.Result, "^setcheckedgame$", System.Text.RegularExpressions.RegexOptions.Multiline));
				Assert.Matches("setcheckedgame\n(.|\n)*getuncheckedgames", serverLog.Result);
			}
		}

		[Fact]
		public void ARaceAPlayerRanSendsTheAdStatsAndTheValidationReplaysItThroughThePhysicsAndRanksIt()
		{
			// The racer's data, the validator's data, and the folder the server serves files from.
			string racer = PlayerRun.NewDataDir(), admin = PlayerRun.NewDataDir(), files = PlayerRun.NewDataDir();
			// The racer with the local calendar (track 1's qualifying in snow), the validation with its log on.
			System.IO.File.WriteAllText(System.IO.Path.Combine(racer, "ApplicationSettings.xml"), "<ApplicationSettings><GsRuntimeFlags><boolean>true</boolean><boolean>false</boolean><boolean>true</boolean></GsRuntimeFlags></ApplicationSettings>");
			System.IO.File.WriteAllText(System.IO.Path.Combine(admin, "ApplicationSettings.xml"), "<ApplicationSettings><GsLogCategories><boolean>true</boolean></GsLogCategories></ApplicationSettings>");
			// The update folder: the version history the login checks, the main menu's ad and its image.
			System.IO.File.WriteAllText(System.IO.Path.Combine(files, "VersionHistory.xml"), "<VersionHistory><Version number=\"0\" mainbundle=\"0\"/></VersionHistory>");
			System.IO.File.Copy(System.IO.Path.Combine(PlayerRun.Root, "Assets/Resources/Splash02.png"), System.IO.Path.Combine(files, "AdMenu.png"));
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog, "--admin admin:secret --files \"" + files + "\""))
			{
				string address = "http://" + serverArgument.Substring("-server ".Length);
				// Written after the server starts, because the ad's image URL needs the server's
				// address.
				System.IO.File.WriteAllText(System.IO.Path.Combine(files, "adcontents.xml"), "<AdContents><AdContent locationid=\"1\" resourceurl=\"" + address + "/AdMenu.png\" resourceid=\"42\" /></AdContents>");
				string[] args = { serverArgument, "-updateserver " + address };
				// Registered, World Cup, Start on track 1 (not qualified: its qualifying), race to the finish.
				PlayerRun.Play(racer, AccountTests.OpenSignup + ";" + AccountTests.Register("racer_93", "secret1")
					+ ";key Escape;frames 30;tap 512 290;frames 60;tap 1112 540;frames 600;tap -808 585;frames 600;tap 512 350;frames 300;key Space;frames 1200", args);
				// The validator starts after the racer's session has ended, so the race is already
				// stored.
				string output = PlayerRun.Play(admin, "frames 1500", "--set StartMode=ModeGameValidation " + string.Join(" ", args),
					"-batchmode -trackname Track1 -weather 3 -gamemode 0 -armed 1 -adminuser admin -adminpass secret");
				server.Kill();
				// Entering the race, the menu views and the ad's impression went with the next transfer.
				Assert.Contains("stats standard: views=1;1,42,1,0\nstats_diga", serverLog.Result);
				Assert.Contains("validation succeeded, nick=racer_93", output);
				Assert.Matches("checked game \\d+ of racer_93: rank 2", serverLog.Result);
			}
		}
	}
}
