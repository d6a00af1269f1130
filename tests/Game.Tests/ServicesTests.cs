using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// Jobs 7 and 83-92: the background services (push, analytics, audio, ads, bundles, pipes, ...) from the player's start.
	public class ServicesTests
	{
		[Fact]
		public void StartOnADeviceRegistersPushAndAudioAndSendsAnalyticsEvents()
		{
			string data = PlayerRun.NewDataDir();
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
				// The push token from the plugin is kept and registered with the server a second time.
				Assert.Contains("PushMessagePlugin.register(local-sender)", output);
				Assert.Contains("PushMessageToken=\"local-push-token\"", File.ReadAllText(Path.Combine(data, "UserConfig.xml")));
				Assert.Equal(2, Regex.Matches(serverLog.Result, "^registerinstallationdevice", RegexOptions.Multiline).Count);
			}
		}
	}
}
