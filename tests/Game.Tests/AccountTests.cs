using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// The account, profile and social screens, run from the player's start with the server stand-in.
	public class AccountTests
	{
		// From the main menu: Profile, then Login on the profile, then the sign-up chooser.
		internal const string OpenSignup = "frames 900;tap 40 40;frames 5;tap 100 305;frames 5";

		// Register on the chooser: accept the terms, fill the desktop form, send it; on the profile, "Not now"
		// on the social connect offered after the registration.
		internal static string Register(string nick, string password, bool fromProfile = true)
		{
			return "tap 650 320;frames 5;tap 300 630;frames 3;tap 900 728;frames 5"
				+ ";click 300 147;type " + nick + ";click 300 187;type " + nick + "@mail.example"
				+ ";click 300 227;type " + password + ";click 300 267;type " + password
				+ ";click 800 147;type Alice;click 800 187;type Smith;tap 780 227"
				+ ";click 740 267;type 3;click 810 267;type 4;click 900 267;type 1990"
				+ ";click 800 307;type Main;click 960 307;type 5;click 760 347;type 1010;click 900 347;type Vienna;frames 3"
				+ ";tap 700 728;frames 600" + (fromProfile ? ";tap 632 474;frames 5" : string.Empty);
		}

		internal static string Login(string nick, string password)
		{
			return "tap 370 320;frames 5;click 600 220;type " + nick + ";click 600 280;type " + password + ";frames 2;tap 900 728;frames 600";
		}

		// The server stand-in with a version history, so the login's version check lets the player online.
		internal static Process StartServer(out string[] args, out Task<string> log, string extra = "")
		{
			string files = PlayerRun.NewDataDir();
			File.WriteAllText(Path.Combine(files, "VersionHistory.xml"), "<VersionHistory><Version number=\"0\" mainbundle=\"0\"/></VersionHistory>");
			Process server = PlayerRun.StartServer(out string serverArgument, out log, "--files \"" + files + "\" " + extra);
			args = new[] { serverArgument, "-updateserver http://" + serverArgument.Substring("-server ".Length) };
			return server;
		}

		[Fact]
		public void NewUserRegistersLogsOutAndLogsInAgainAWrongPasswordIsRefusedAndTheNextStartLogsIn()
		{
			string data = PlayerRun.NewDataDir();
			using (Process server = StartServer(out string[] args, out Task<string> log))
			{
				string output = PlayerRun.Play(data, OpenSignup + ";" + Register("alice_1", "secret1") + ";screen"
					// Logout deletes the local profile after its confirmation.
					+ ";tap 100 305;frames 5;tap 390 474;frames 30;screen"
					+ ";tap 100 305;frames 5;" + Login("alice_1", "wrongpw") + ";screen"
					+ ";tap 512 454;frames 3;tap 100 728;frames 5;" + Login("alice_1", "secret1") + ";screen", args);
				// The next start logs the stored profile in from the main menu, in the background,
				// and the nation picked on the profile is kept.
				string next = PlayerRun.Play(data, "frames 900;screen;tap 40 40;frames 5;tap 100 385;frames 5;tap 600 295;frames 2;tap 900 728;frames 5", args);
				server.Kill();
				Assert.Contains("Label [152 8 300 24] \"alice_1\"", next);
				Assert.Contains("Location=\"2\"", File.ReadAllText(Path.Combine(data, "Profiles.xml")));
				Assert.Equal(3, Regex.Matches(log.Result, "^login alice_1: ok", RegexOptions.Multiline).Count);
				string[] screens = output.Split("ok screen");
				Assert.Contains("Label [72 148 300 32] \"alice_1\"", screens[0]);
				Assert.Contains("\"Logout\"", screens[0]);
				Assert.Contains("Label [72 148 300 32] \"Guest\"", screens[1]);
				Assert.Contains("wrong nickname or password", screens[2]);
				Assert.Contains("Label [72 148 300 32] \"alice_1\"", screens[3]);
				Assert.DoesNotMatch("(?m)^Exception", output);
				// The account was made once, and the passwords went as the same hash.
				Assert.Single(Regex.Matches(log.Result, "^register$", RegexOptions.Multiline));
				Assert.Matches("login alice_1: ok(.|\n)*login alice_1: wrong(.|\n)*login alice_1: ok(.|\n)*login alice_1: ok", log.Result);
				Assert.Contains("Nickname=\"alice_1\"", File.ReadAllText(Path.Combine(data, "Profiles.xml")));
			}
		}

		[Fact]
		public void EditReadsTheAccountBackFromTheServerAndSavesIt()
		{
			using (Process server = StartServer(out string[] args, out Task<string> log))
			{
				// Edit asks for the password again, then shows what the server keeps and saves the change.
				string output = PlayerRun.Play(PlayerRun.NewDataDir(), OpenSignup + ";" + Register("bob_2", "secret2")
					+ ";tap 280 305;frames 5;click 600 280;type secret2;frames 2;tap 900 728;frames 600;screen"
					+ ";click 900 347;type X;frames 2;tap 700 728;frames 400;screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("Label [16 88 992 36] \"Edit account\"", screens[0]);
				Assert.Contains("TextField [828 330 170 34] \"Vienna\"", screens[0]);
				Assert.DoesNotContain("Edit account", screens[1]);
				Assert.Matches("login bob_2: ok\n(.|\n)*playerdata\n(.|\n)*updateplayer", log.Result);
			}
		}

		// Logout with two stored profiles deletes the current one; the login of the other waits behind the
		// profile's cup-rank request, which holds the transfer, and the run's properties then go to that account.
		[Fact]
		public void DeletingOneOfTwoStoredProfilesLogsTheOtherIn()
		{
			string data = PlayerRun.NewDataDir();
			string profiles = string.Concat(new[] { "dora_1", "egon_1" }.Select(nick => "<Profile xsi:type=\"GameProfile\"><Player Nickname=\"" + nick
				+ "\" Password=\"" + Client.Logger.GetMd5Hash("secret1") + "\" /></Profile>"));
			File.WriteAllText(Path.Combine(data, "Profiles.xml"), "<Profiles xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" CurrentProfile=\"1\"><ProfilList>"
				+ profiles + "</ProfilList></Profiles>");
			using (Process server = StartServer(out string[] args, out Task<string> log))
			{
				using (CompetitionTests.Wire wire = new CompetitionTests.Wire(args[0]))
				{
					wire.Call("register", "nickname", "dora_1", "password", Client.Logger.GetMd5Hash("secret1"), "location", "2");
					wire.Call("register", "nickname", "egon_1", "password", Client.Logger.GetMd5Hash("secret1"), "location", "2");
				}
				string output = PlayerRun.Play(data, "frames 900;tap 40 40;frames 60;tap 100 305;frames 5;tap 390 474;frames 300;screen;tap 100 728;frames 60", args);
				server.Kill();
				Assert.Contains("Label [72 148 300 32] \"dora_1\"", output);
				Assert.Matches("login egon_1: ok\n(.|\n)*login dora_1: ok\n(.|\n)*setproperty", log.Result);
			}
		}
			// Play, then the "Friend Duel" card's Play button, from the main menu.
		internal const string OpenFriendDuel = "frames 900;tap 512 290;frames 30;tap 2312 540";

		[Fact]
		public void OnlineGateOpensTheGiftCoinChooserForAGuestAndPassesOnceRegistered()
		{
			using (Process server = StartServer(out string[] args, out Task<string> log))
			{
				// Register from the chooser the gate opens; the gate then lets the duel hub open.
				string output = PlayerRun.Play(PlayerRun.NewDataDir(), OpenFriendDuel + ";frames 300;screen;"
					+ Register("gate_1", "secret1", false).Replace("frames 600", "frames 900") + ";screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("Label [242 364 260 30] \"+ 100\"", screens[0]);
				Assert.Contains("Label [522 364 260 30] \"+ 100\"", screens[0]);
				Assert.Contains("Label [152 8 300 24] \"gate_1\"", screens[1]);
				Assert.Contains("\"Friends\"", screens[1]);
				Assert.Matches("register\n(.|\n)*login gate_1: ok(.|\n)*getfriendduels", log.Result);
			}
		}

		[Fact]
		public void SocialConnectStoresTheSocialIdGrantsItsBonusAndOpensTheInvite()
		{
			string data = PlayerRun.NewDataDir();
			using (Process server = StartServer(out string[] args, out Task<string> log))
			{
				// Connect on the profile (the offer after the registration was put off), OK on the offer, then on its success.
				string output = PlayerRun.Play(data, OpenSignup + ";" + Register("social_1", "secret1")
					+ ";tap 100 465;frames 30;screen;tap 392 474;frames 400;screen;tap 512 499;frames 30;screen;plugins FbPlugin", args);
				// The next start's login keeps the link as it was made; Logout then signs out of the social network.
				PlayerRun.Play(data, "frames 900", args);
				string kept = File.ReadAllText(Path.Combine(data, "Profiles.xml"));
				string logout = PlayerRun.Play(data, "frames 900;tap 40 40;frames 5;tap 100 305;frames 5;tap 390 474;frames 30;plugins FbPlugin", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("Label [292 384 440 40] \"+ 200\"", screens[0]);
				Assert.Contains("\"Connected as Test User.\"", screens[1]);
				Assert.Contains("Label [788 24 120 32] \"800", screens[1]);
				Assert.Contains("\"Invite friends\"", screens[2]);
				Assert.Contains("FbPlugin.inviteFriends(", screens[3]);
				Assert.Contains("facebookconnect", log.Result);
				Assert.Contains("SocialId=\"100000000000001\" SocialName=\"Test User\" SocialNetworkType=\"2\"", kept);
				Assert.Contains("FbPlugin.logout()", logout);
			}
		}

		[Fact]
		public void TheSocialGameRegistersItsUserByItselfAndTheNextStartLogsInByTheNickname()
		{
			// The editor run starts the edition the app config's project section names, the social game.
			string data = PlayerRun.NewDataDir();
			using (Process server = StartServer(out string[] args, out Task<string> log))
			{
				PlayerRun.PlayInEditor(data, "frames 900", args);
				string next = PlayerRun.PlayInEditor(data, "frames 900;screen", args);
				server.Kill();
				Assert.Matches("getplayersbyfbid\n(.|\n)*createnickname\n(.|\n)*register\n(.|\n)*login Player1: ok\n(.|\n)*login Player1: ok", log.Result);
				Assert.Contains("Label [152 8 300 24] \"Player1\"", next);
				Assert.Contains("SocialId=\"100000000000001\"", File.ReadAllText(Path.Combine(data, "Profiles.xml")));
			}
		}

		[Fact]
		public void PlayersAreFoundAddedAsFriendsAndRemoved()
		{
			using (Process server = StartServer(out string[] args, out Task<string> log))
			{
				foreach (string nick in new[] { "pal_1", "pal_2" })
				{
					PlayerRun.Play(PlayerRun.NewDataDir(), OpenSignup + ";" + Register(nick, "secret1"), args);
				}
				string data = PlayerRun.NewDataDir();
				PlayerRun.Play(data, OpenSignup + ";" + Register("seeker_1", "secret1"), args);
				// Friends, a pattern matching both, pick the second, remove it, then a pattern nobody matches.
				string output = PlayerRun.Play(data, OpenFriendDuel + ";frames 900;tap 357 645;frames 20;click 412 125;type pal;frames 2;tap 720 125;frames 600;screen"
					+ ";tap 512 195;frames 600;screen;tap 752 200;frames 600;screen;click 412 125;type zzz;frames 2;tap 720 125;frames 600;screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("Button [212 110 600 50] \"pal_1\"", screens[0]);
				Assert.Contains("Button [212 170 600 50] \"pal_2\"", screens[0]);
				Assert.Contains("Label [222 180 300 40] \"pal_2\"", screens[1]);
				Assert.DoesNotContain("pal_2", screens[2]);
				Assert.Contains("No new player found by that name.", screens[3]);
				Assert.Equal(2, Regex.Matches(log.Result, "^friend$", RegexOptions.Multiline).Count);
			}
		}
			[Fact]
		public void AConnectedPlayerSharesATrainingBest()
		{
			string data = RacingTests.DataWithLocalCalendar();
			using (Process server = StartServer(out string[] args, out Task<string> log))
			{
				// OK on the connect offered after the registration, then on its success; then a practice race on Track1 and Share.
				PlayerRun.Play(data, OpenSignup + ";" + Register("share_1", "secret1", false) + ";tap 392 474;frames 400;tap 512 499;frames 30", args);
				string output = PlayerRun.Play(data, "frames 900;tap 512 290;frames 60;tap 512 540;frames 120;tap -808 585;frames 300;tap 512 350;frames 300"
					+ ";key Space;frames 900;tap 512 640;frames 30;screen;tap 742 585;frames 300;screen;plugins FbPlugin", args);
				// After a restart a new best (Track1 in snow) offers the share without its bonus: it is paid once, also on the server.
				string again = PlayerRun.Play(data, "frames 900;tap 512 290;frames 60;tap 512 540;frames 120;tap 700 175;frames 5;tap 792 585;frames 300"
					+ ";tap 512 350;frames 300;key Space;frames 900;tap 512 640;frames 30;screen", args);
				server.Kill();
				Assert.Contains("Label [822 560 70 50] \"+ 0\"", again);
				Assert.Contains("Label [788 24 120 32] \"900\"", again);
				Assert.Matches("inventory share_1: c,900,.*bfp,1,\nvirtualpurchase", log.Result);
				string[] screens = output.Split("ok screen");
				Assert.Contains("Label [822 560 70 50] \"+ 50\"", screens[0]);
				Assert.Contains("FbPlugin.post({\"fbid\":\"100000000000001\"", screens[2]);
				Assert.Contains("\"description\":\"Test User trained 0:18.414 on Track1 (Sunny", screens[2]);
			}
		}
	}
}
