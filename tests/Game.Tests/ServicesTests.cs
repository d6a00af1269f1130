using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// The background services (push, analytics, audio, ads, bundles, pipes, ...) from the player's start.
	public class ServicesTests
	{
		// On a phone: with the server's clock 12 days before the shipped Track4 sale, the start schedules its notification;
		// the scheduler, shown modally over the World Cup track list too, completes once it has scheduled, so the list takes taps.
		[Fact]
		public void OnAPhoneASaleNotificationIsScheduledAndTheTrackListTakesTaps()
		{
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log, "--time 2030-05-20T00:00:00Z"))
			{
				string output = PlayerRun.Play(RacingTests.DataWithLocalCalendar(), "frames 900;tap 512 290;frames 60;tap 1112 540;frames 300;screen;plugins PushMessagePlugin",
					args.Append("--platform Android").ToArray());
				server.Kill();
				Assert.Contains("\"Track1\"", output);
				Assert.DoesNotContain("(disabled)", output);
				Assert.Matches(@"PushMessagePlugin\.schedule\(1,Sale: Early-access track 30%25 off,A sale starts,Early-access track is 30%25 off for 72 hours\.,10\d{5}\)", output);
			}
		}

		[Fact]
		public void StartOnADeviceRegistersPushAndAudioAndSendsAnalyticsEvents()
		{
			string data = PlayerRun.NewDataDir();
			// The DEFAULT and STATE log channels on (LogCat order), to read the mute state and the menu bar's rules.
			File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), "<ApplicationSettings><GsLogCategories><boolean>true</boolean>"
				+ string.Concat(Enumerable.Repeat("<boolean>false</boolean>", 15)) + "<boolean>true</boolean></GsLogCategories></ApplicationSettings>");
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog))
			{
				string updateServer = "-updateserver http://" + serverArgument.Substring("-server ".Length);
				string output = PlayerRun.Play(data, "frames 900;plugins", "--platform Android", serverArgument, updateServer);
				server.Kill();
				Assert.DoesNotContain("Exception", output);
				// The tracking plugin is the listener the states log to; attribution tracks the install once.
				Assert.Contains("FlurryPlugin.onStartSession(local-flurry)", output);
				Assert.Contains("FlurryPlugin.logEvent(menu_main,)", output);
				Assert.Contains("HasOffersPlugin.TrackAction(Install)", output);
				Assert.Contains("AudioPlugin.Init(1000)", output);
				// The audio plugin's answer sets the mute state; the main menu's bar waits while a modal state holds the screen, then shows.
				Assert.Contains("[DEFAULT] sound unmuted", output);
				Assert.Contains("[STATE] MenuBarManager state StateGameMobileMenuMain is disabled by modal state", output);
				Assert.Contains("[STATE] MenuBarManager show bar of state StateGameMobileMenuMain: True", output);
				// The push token from the plugin is kept and registered with the server a second time.
				Assert.Contains("PushMessagePlugin.register(local-sender)", output);
				Assert.Contains("PushMessageToken=\"local-push-token\"", File.ReadAllText(Path.Combine(data, "UserConfig.xml")));
				Assert.Equal(2, Regex.Matches(serverLog.Result, "^registerinstallationdevice", RegexOptions.Multiline).Count);
			}
		}

		[Fact]
		public void AnAdsDlcALiveStringTableAndAnAdComeFromTheUpdateServer()
		{
			string data = PlayerRun.NewDataDir();
			// The DLC log channel (LogCat order: DEFAULT, ACHIEVEMENTS, BUILD, DIGA, DLC) on, to read what the menu did.
			File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), "<ApplicationSettings><GsLogCategories>" + string.Concat(Enumerable.Repeat("<boolean>true</boolean>", 5)) + "</GsLogCategories></ApplicationSettings>");
			// The update folder, with the ad server's contents (which name the server's own address) and ad image.
			string files = PlayerRun.NewDataDir();
			foreach (string file in Directory.GetFiles(Path.Combine(PlayerRun.Root, "tests/Game.Tests/UpdateServer"), "*", SearchOption.AllDirectories))
			{
				string copy = Path.Combine(files, Path.GetRelativePath(Path.Combine(PlayerRun.Root, "tests/Game.Tests/UpdateServer"), file));
				Directory.CreateDirectory(Path.GetDirectoryName(copy));
				File.Copy(file, copy);
			}
			File.Copy(Path.Combine(PlayerRun.Root, "Assets/Resources/Splash02.png"), Path.Combine(files, "AdMenu.png"));
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog, "--files \"" + files + "\""))
			{
				string address = "http://" + serverArgument.Substring("-server ".Length);
				File.WriteAllText(Path.Combine(files, "adcontents.xml"), "<AdContents><AdContent locationid=\"1\" resourceurl=\"" + address + "/AdMenu.png\" resourceid=\"42\" /></AdContents>");
				string output = PlayerRun.Play(data, "frames 900;screen", serverArgument, "-updateserver " + address);
				server.Kill();
				Assert.DoesNotContain("Exception", output);
				// The main menu's "Ads" DLC: the version file names it, its bundle is downloaded and applied.
				Assert.Contains("GET /VersionFile.xml", serverLog.Result);
				Assert.Contains("GET /StandaloneWindows/DLC/1/Ads.unity3d", serverLog.Result);
				Assert.Contains("ApplyAdvertisementsFromDlc() -> True", output);
				// The live string table's text wins over the shipped one.
				Assert.Contains("Button [312 240 400 100] \"Race\"", output);
				// The ad of location 1 is downloaded and shown on the menu's ad image.
				Assert.Contains("GET /AdMenu.png", serverLog.Result);
				Assert.Contains("Texture [362 580 300 80] \"AdMenu\"", output);
			}
			// A bundle line without a locale is offered all the same.
			string versionFile = Path.Combine(files, "VersionFile.xml");
			File.WriteAllText(versionFile, File.ReadAllText(versionFile).Replace(" Locale=\"\"", string.Empty));
			File.Delete(Path.Combine(files, "adcontents.xml"));
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog, "--files \"" + files + "\""))
			{
				string output = PlayerRun.Play(PlayerRun.NewDataDir(), "frames 900", serverArgument, "-updateserver http://" + serverArgument.Substring("-server ".Length));
				server.Kill();
				Assert.DoesNotContain("Exception", output);
				Assert.Contains("GET /StandaloneWindows/DLC/1/Ads.unity3d", serverLog.Result);
			}
		}

		[Fact]
		public void TheServerTimeComesWithTheCalendarAtTheStartAndIsWhatTheDebugMenuPrints()
		{
			// The DebugTools flag (fourth) and the IN_APP_PURCHASE log channel (eleventh) on.
			string data = PlayerRun.NewDataDir();
			File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), "<ApplicationSettings><GsRuntimeFlags><boolean>false</boolean><boolean>false</boolean><boolean>false</boolean><boolean>true</boolean></GsRuntimeFlags>"
				+ "<GsLogCategories>" + string.Concat(Enumerable.Repeat("<boolean>false</boolean>", 10)) + "<boolean>true</boolean></GsLogCategories></ApplicationSettings>");
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog))
			{
				// F1, Functions, Print Sales.
				string output = PlayerRun.Play(data, "frames 900;key F1;frames 3;tap 100 95;frames 3;tap 100 395;frames 3", serverArgument,
					"-updateserver http://" + serverArgument.Substring("-server ".Length));
				server.Kill();
				Assert.Contains("getcompetitioncalendar", serverLog.Result);
				// Without the server's time it would be the default date (year 1).
				Assert.Matches("Current server time utc: \\d\\d/\\d\\d/2\\d\\d\\d", output);
			}
		}

		[Fact]
		public void StartedByTheLauncherTheGameReadsTheVersionHashOverThePipes()
		{
			string data = PlayerRun.NewDataDir();
			// The default log channel on, to read what the game got.
			File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), "<ApplicationSettings><GsLogCategories><boolean>true</boolean></GsLogCategories></ApplicationSettings>");
			// bin/CONFIGURATION/net10.0 of each program, as the tests are built.
			string bin = Path.Combine("bin", new DirectoryInfo(Path.TrimEndingDirectorySeparator(System.AppContext.BaseDirectory)).Parent.Name, "net10.0");
			string launcherDll = Path.Combine(PlayerRun.Root, "stubs/Launcher", bin, "Launcher.dll");
			string playerDll = Path.Combine(PlayerRun.Root, "stubs/Player", bin, "Player.dll");
			var info = new ProcessStartInfo("dotnet", "\"" + launcherDll + "\" --versionhash 0123abcd -- dotnet \"" + playerDll + "\" --data \"" + data + "\" -server 127.0.0.1:9")
			{
				RedirectStandardInput = true,
				RedirectStandardError = true,
				RedirectStandardOutput = true,
				WorkingDirectory = PlayerRun.Root,
			};
			using (Process launcher = Process.Start(info))
			{
				launcher.StandardInput.Write("frames 300\nquit\n");
				launcher.StandardInput.Close();
				Task<string> output = launcher.StandardOutput.ReadToEndAsync();
				string log = launcher.StandardError.ReadToEnd();
				launcher.WaitForExit();
				Assert.Contains("launcher: get versionhash -> 0123abcd", log);
				Assert.Contains("[DEFAULT] got versionhash 0123abcd", log + output.Result);
			}
		}
	}
}
