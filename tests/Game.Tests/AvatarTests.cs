using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// Job 80: the avatar editor, opened from the top bar, changes the skier and saves it to the profile.
	public class AvatarTests
	{
		// Top bar Avatar button, the editor's feature buttons, its OK button.
		private const string OpenEditor = "frames 600;tap 110 40;frames 30";
		private const string Ok = "tap 400 630;frames 5";

		[Fact]
		public void GenderAndStartingNumberAreSavedAndShownAgainAfterARestart()
		{
			string data = PlayerRun.NewDataDir();
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog))
			{
				string updateServer = "-updateserver http://" + serverArgument.Substring("-server ".Length);
				// Skin: the Female radio button; Number: +1 three times.
				string first = PlayerRun.Play(data, OpenEditor + ";tap 90 140;frames 3;tap 250 510;frames 3;" + Ok
					+ ";tap 410 140;frames 3;tap 450 360;frames 2;tap 450 360;frames 2;tap 450 360;frames 20;screen;" + Ok, serverArgument, updateServer);
				Assert.DoesNotContain("Exception", first);
				Assert.Contains("Label [216 276 80 40] \"4\"", first);
				string profiles = File.ReadAllText(Path.Combine(data, "Profiles.xml"));
				Assert.Contains("PlayerModel:1,", profiles);
				Assert.Contains("StartingNumber:4,", profiles);

				string second = PlayerRun.Play(data, OpenEditor + ";screen;tap 90 140;frames 3;screen", serverArgument, updateServer);
				server.Kill();
				Assert.DoesNotContain("Exception", second);
				Assert.Contains("Label [386 100 40 24] \"4\"", second);
				Assert.Contains("\"(*) Female\"", second);
			}
		}
	}
}
