using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// The start from the player, through the splash, the load, the country gate and the
	// economy bootstrap to the main menu, with the server stand-in or without it.
	public class StartTests
	{
		[Fact]
		public void SplashShowsAndATapSkipsIt()
		{
			string output = PlayerRun.Play(PlayerRun.NewDataDir(), "frames 5;screen;tap 500 300;frames 3;screen");
			string[] screens = output.Split("ok screen");
			Assert.Contains("\"Splash01\"", screens[0]);
			Assert.DoesNotContain("Splash0", screens[1]);
			Assert.DoesNotContain("Exception", output);
		}

		[Fact]
		public void StartReachesTheMainMenuAndASecondStartTakesTheCachedCountry()
		{
			string data = PlayerRun.NewDataDir();
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog))
			{
				string updateServer = "-updateserver http://" + serverArgument.Substring("-server ".Length);
				string first = PlayerRun.Play(data, "frames 900;screen", serverArgument, updateServer);
				Assert.True(first.Contains("\"Play\""), first);
				Assert.Contains("\"Settings\"", first);
				Assert.DoesNotContain("Exception", first);
				Assert.DoesNotContain("unknown node", first);
				// The edition's language was chosen, and the installation registered with the server.
				string userConfig = File.ReadAllText(Path.Combine(data, "UserConfig.xml"));
				Assert.Contains("Language=\"en\"", userConfig);
				Assert.Contains("InstallationDeviceRegistered=\"true\"", userConfig);

				string second = PlayerRun.Play(data, "frames 900;screen", serverArgument, updateServer);
				Assert.Contains("\"Play\"", second);
				server.Kill();
				// Only the first start asked the server for the country.
				Assert.Single(Regex.Matches(serverLog.Result, "^getcountry", RegexOptions.Multiline));
			}
		}

		[Fact]
		public void ACountryOutsideTheAllowListIsRefused()
		{
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog, "--country XX"))
			{
				string updateServer = "-updateserver http://" + serverArgument.Substring("-server ".Length);
				string output = PlayerRun.Play(PlayerRun.NewDataDir(), "frames 450;screen", serverArgument, updateServer);
				server.Kill();
				Assert.Contains("Sorry, the game is not available in your country.", output);
				Assert.DoesNotContain("registerinstallationdevice", serverLog.Result);
			}
		}

		[Fact]
		public void WithoutServerTheCountryGateOffersRetry()
		{
			// The transfer's own error comes first, over the gate; its OK leaves the gate's Retry.
			string output = PlayerRun.Play(PlayerRun.NewDataDir(), "frames 450;tap 512 454;frames 5;screen", "-server 127.0.0.1:9 -updateserver http://127.0.0.1:9");
			Assert.Contains("Could not connect to the server", output);
			Assert.Contains("\"Retry\"", output);
		}

	}
}
