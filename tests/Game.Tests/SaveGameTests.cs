using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// The profile saved on a menu pop and synced to the server; a second device gets it back at its login.
	public class SaveGameTests
	{
		[Fact]
		public void AppearanceSyncedOnAMenuPopComesBackOnASecondDevice()
		{
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log))
			{
				// The guest picks the female skier, registers (the guest's profile becomes the account's), and Esc pops the profile.
				string firstData = PlayerRun.NewDataDir();
				string first = PlayerRun.Play(firstData, "frames 900;tap 110 40;frames 30;tap 90 140;frames 3;tap 250 510;frames 3;tap 400 630;frames 5;tap 100 728;frames 30"
					+ ";tap 40 40;frames 5;tap 100 305;frames 5;" + AccountTests.Register("sync_15", "secret1") + ";frames 200;key Escape;frames 60;screen", args);
				string second = PlayerRun.NewDataDir();
				PlayerRun.Play(second, AccountTests.OpenSignup + ";" + AccountTests.Login("sync_15", "secret1") + ";frames 150", args);
				// The first device sends its gift-coin transfer (bonus bo) again on each start until its inventory is next saved: it counts once.
				PlayerRun.Play(firstData, "frames 900", args);
				PlayerRun.Play(firstData, "frames 900", args);
				server.Kill();
				Assert.DoesNotMatch("(?m)^Exception", first);
				// The guest's coins stay with the account, with the gift coins on top.
				Assert.Contains("Label [788 24 120 32] \"600\"", first);
				Assert.Matches("(?m)^setproperty$", log.Result);
				Assert.Matches("(?m)^setlocation$", log.Result);
				Assert.Matches("login sync_15: ok(.|\n)*getproperties", log.Result);
				Assert.Contains("inventory sync_15: c,600,", log.Result);
				Assert.DoesNotContain("c,700,", log.Result);
				string profiles = File.ReadAllText(Path.Combine(second, "Profiles.xml"));
				Assert.Matches("<Settings entries=\"[^\"]*PlayerModel:1,[^\"]*\" nickname=\"\" OnlineSaved=\"True\"", profiles);
			}
		}
	}
}
