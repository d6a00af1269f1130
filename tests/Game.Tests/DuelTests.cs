using System.Diagnostics;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// Jobs 46-50: the duel hub, the friend duel list and a new challenge, run from the player's start with the server stand-in.
	public class DuelTests
	{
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
	}
}
