using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// The user config is loaded at the start, merged with the app's default section and saved back.
	public class UserConfigTests
	{
		[Fact]
		public void ChangedOptionsSurviveARestartAndTheCountersGoOn()
		{
			string data = PlayerRun.NewDataDir();
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog))
			{
				string updateServer = "-updateserver http://" + serverArgument.Substring("-server ".Length);
				PlayerRun.Play(data, "frames 600", serverArgument, updateServer);
				string file = Path.Combine(data, "UserConfig.xml");
				// Options as the game's screens set them: game type, a track's weather, a seen hint.
				string changed = File.ReadAllText(file).Replace("<GameType>PRACTICE</GameType>", "<GameType>WORLDCUP</GameType>")
					.Replace("<TrackWeather entries=\"\" nickname=\"\" />", "<TrackWeather entries=\"Track1:3\" nickname=\"\" />")
					.Replace("<SeenLoadingHints />", "<SeenLoadingHints><string>Hint4</string></SeenLoadingHints>");
				File.WriteAllText(file, changed);

				string output = PlayerRun.Play(data, "frames 600;screen", serverArgument, updateServer);
				server.Kill();
				Assert.Contains("\"Play\"", output);
				string saved = File.ReadAllText(file);
				Assert.Contains("<GameType>WORLDCUP</GameType>", saved);
				Assert.Contains("<TrackWeather entries=\"Track1:3\"", saved);
				Assert.Contains("<string>Hint4</string>", saved);
				Assert.Contains("<MainMenuVisits>2</MainMenuVisits>", saved);
				Assert.Contains("Language=\"en\"", saved);
			}
		}
	}
}
