using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// The avatar editor, opened from the top bar, changes the skier and saves it to the profile.
	public class AvatarTests
	{
		// Top bar Avatar button, the editor's feature buttons, its OK button.
		private const string OpenEditor = "frames 900;tap 110 40;frames 30";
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

				// The editor left at once, while it still loads, keeps what the profile holds.
				PlayerRun.Play(data, "frames 900;tap 110 40;frames 2;key Escape;frames 30", serverArgument, updateServer);
				profiles = File.ReadAllText(Path.Combine(data, "Profiles.xml"));
				Assert.Contains("PlayerModel:1,", profiles);
				Assert.Contains("StartingNumber:4,", profiles);

				// Then the locked red helmet: Buy, the shop's confirm, Buy; the lock goes, OK keeps it.
				string second = PlayerRun.Play(data, OpenEditor + ";screen;tap 90 140;frames 3;screen;" + Ok + ";tap 90 240;frames 30;tap 196 156;frames 10"
					+ ";tap 410 630;frames 30;click 362 594;frames 90;screen;" + Ok, serverArgument, updateServer);
				server.Kill();
				Assert.DoesNotContain("Exception", second);
				Assert.Contains("Label [386 100 40 24] \"4\"", second);
				Assert.Contains("\"(*) Female\"", second);
				string bought = second.Split("ok screen")[2];
				Assert.Contains("Label [788 24 120 32] \"350\"", bought);
				Assert.Contains("Button [336 600 150 60] \"OK\"", bought);
				Assert.Contains("Helmet:1,", File.ReadAllText(Path.Combine(data, "Profiles.xml")));
				Assert.Contains("c,350,HlmRed,1,", serverLog.Result);
			}
		}
	}
}
