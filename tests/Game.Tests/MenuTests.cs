using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Game.Tests
{
	// The menus and info screens, each reached from the player's start with the server stand-in.
	public class MenuTests : IDisposable
	{
		private readonly Process server;
		private readonly string[] serverArgs;

		public MenuTests()
		{
			server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog);
			serverArgs = new[] { serverArgument, "-updateserver http://" + serverArgument.Substring("-server ".Length) };
		}

		public void Dispose()
		{
			server.Kill();
			server.Dispose();
		}

		private string Play(string data, string commands)
		{
			string output = PlayerRun.Play(data, "frames 900;" + commands, serverArgs);
			Assert.DoesNotContain("Exception", output);
			return output;
		}

		private static string[] Screens(string output)
		{
			return output.Split("ok screen");
		}

		// Play opens the carousel, one card a game type; a locked card toasts its level, Back returns.
		[Fact]
		public void PlayShowsTheModeCardsALockedCardToastsItsLevelAndBackReturns()
		{
			string[] screens = Screens(Play(PlayerRun.NewDataDir(), "tap 512 290;frames 60;screen;tap 1712 540;frames 2;screen;tap 100 728;frames 30;screen"));
			foreach (string title in new[] { "Practice", "World Cup", "Bonus Cup", "Friend Duel", "Team Race", "Public Duel" })
			{
				Assert.Contains("\"" + title + "\"", screens[0]);
			}
			Assert.Contains("\"Reach level 3\"", screens[0]);
			Assert.DoesNotContain("Reach level 2", screens[0]);
			Assert.Contains("\"Bonus Cup opens at level 3\"", screens[1]);
			Assert.Contains("\"Credits\"", screens[2]);
			Assert.DoesNotContain("\"Practice\"", screens[2]);
		}

		// A toggled option is saved on close and shown so on the next start; the music the user
		// switched off stays off over the game's base level.
		[Fact]
		public void OptionsAreSavedOnCloseAndReadBackOnTheNextStart()
		{
			string data = PlayerRun.NewDataDir();
			File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), "<ApplicationSettings><GsLogCategories><boolean>true</boolean></GsLogCategories></ApplicationSettings>");
			string first = Play(data, "tap 412 728;frames 30;screen;tap 400 220;tap 400 380;frames 3;tap 100 728;frames 5");
			Assert.Contains("Label [612 205 100 30] \"On\"", Screens(first)[0]);
			string config = File.ReadAllText(Path.Combine(data, "UserConfig.xml"));
			Assert.Contains("<SgPair Id=\"MUSIC\" Value=\"0\" />", config);
			Assert.Contains("<Vibration>true</Vibration>", config);
			Assert.Contains("CurrentScheme:TiltAuto", File.ReadAllText(Path.Combine(data, "Profiles.xml")));

			string output = Play(data, "tap 412 728;frames 30;screen");
			Assert.EndsWith("MUSIC volume 0", output.Split('\n').Last(line => line.Contains("sound group MUSIC")));
			string second = Screens(output)[0];
			Assert.Contains("Label [612 205 100 30] \"Off\"", second);
			Assert.Contains("Label [612 365 100 30] \"On\"", second);
		}

		// The credits scroll up, the links open in the web view and feedback as mail.
		[Fact]
		public void CreditsScrollAndOpenTheirLinksAndTheFeedbackMail()
		{
			string output = Play(PlayerRun.NewDataDir(), "tap 612 728;frames 2;screen;frames 60;screen;tap 312 728;tap 712 728;frames 2");
			string[] screens = Screens(output);
			float Top(string screen) => float.Parse(screen.Split("Label [262 ")[1].Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture);
			Assert.InRange(Top(screens[0]) - Top(screens[1]), 150f, 160f);
			Assert.Contains("opened https://www.facebook.com/example-ski-game (web view)", output);
			Assert.Contains("opened mailto:feedback@example.com?subject=Feedback&body=", output);
			Assert.Contains("body=Product%3a%20com.example.skigame%0aPlatform%3a%20StandaloneWindows", output);
		}

		// Exit asks first; Cancel keeps the game, Back then OK quits.
		[Fact]
		public void ExitAsksAndQuitsOnlyWhenConfirmed()
		{
			string output = Play(PlayerRun.NewDataDir(), "tap 918 728;frames 3;screen;tap 632 474;frames 3;screen;key Escape;frames 3;tap 392 474;frames 3");
			string[] screens = Screens(output);
			Assert.Contains("\"Do you really want to quit the game?\"", screens[0]);
			Assert.DoesNotContain("quit the game", screens[1]);
			Assert.Contains("the game called Application.Quit", output);
		}

		// A stored profile's login checks the version first; a history that needs a newer main
		// bundle shows the update prompt, and Retry opens the store page.
		[Fact]
		public void ANewerRequiredVersionShowsTheUpdatePromptWhoseRetryOpensTheStorePage()
		{
			string files = PlayerRun.NewDataDir();
			File.WriteAllText(Path.Combine(files, "VersionHistory.xml"), "<VersionHistory><Version number=\"7\" mainbundle=\"5\"/></VersionHistory>");
			// A first start registers the installation and its country, then the profile is stored.
			string data = PlayerRun.NewDataDir();
			Play(data, "frames 1");
			File.WriteAllText(Path.Combine(data, "Profiles.xml"), "<Profiles xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" CurrentProfile=\"0\">"
				+ "<ProfilList><Profile xsi:type=\"GameProfile\"><Player Nickname=\"vera_9\" Password=\"0\" /></Profile></ProfilList></Profiles>");
			using (Process updates = PlayerRun.StartServer(out string serverArgument, out Task<string> log, "--files \"" + files + "\""))
			{
				string output = PlayerRun.Play(data, "frames 900;screen;tap 500 450;frames 3", "--platform Android", serverArgument,
					"-updateserver http://" + serverArgument.Substring("-server ".Length));
				updates.Kill();
				string prompt = Screens(output)[0];
				Assert.Contains("\"A newer version of the game is required. Tap Retry to open the store and update.\"", prompt);
				Assert.Contains("Button [427 424 170 60] \"Retry\"", prompt);
				Assert.Contains("opened market://details?id=com.example.skigame", output);
				Assert.DoesNotContain("login vera_9", log.Result);
			}
		}

		// A track's Start shows the loading screen (track, mode and weather, a hint) while the
		// race loads; the due rate prompt is put off with Later; Back shows the loading screen again on the way
		// to the menu's track list.
		[Fact]
		public void TheLoadingScreenShowsBetweenMenuAndRaceAndTheDueRatePromptIsPutOff()
		{
			string data = RacingTests.DataWithLocalCalendar();
			File.WriteAllText(Path.Combine(data, "UserConfig.xml"), "<GameUserConfig><RateDialog><AppStarts>6</AppStarts><Enabled>true</Enabled></RateDialog></GameUserConfig>");
			string output = Play(data, "tap 512 290;frames 60;tap 512 540;frames 120;tap -808 585;frames 2;screen;tap 300 460;frames 40;screen"
				+ ";tap 100 728;frames 2;screen;frames 60;screen");
			string[] screens = Screens(output);
			Assert.Contains("Label [112 32 600 40] \"Track1", screens[0]);
			Assert.Contains("\"Classic, Sunny", screens[0]);
			Assert.Matches("Label \\[112 560 800 80\\] \"[A-Z][^\"]+\\.", screens[0]);
			Assert.Contains("\"Do you enjoy the game? Please take a moment to rate it in the store.\"", screens[0]);
			Assert.Contains("<Later>1</Later>", File.ReadAllText(Path.Combine(data, "UserConfig.xml")));
			Assert.Contains("\"Ski setup\"", screens[1]);
			Assert.DoesNotContain("rate it", screens[1]);
			Assert.Contains("Label [112 32 600 40] \"Track1\"", screens[2]);
			Assert.Contains("\"Practice on a sunny, grippy slope.\"", screens[3]);
			Assert.DoesNotContain("Label [112 32 600 40]", screens[3]);
		}

		// The menu's help button opens the quick help of the screen under it; OK closes it.
		[Fact]
		public void HelpShowsTheQuickHelpOfTheScreenUnderIt()
		{
			string[] screens = Screens(Play(PlayerRun.NewDataDir(), "tap 980 110;frames 3;screen;tap 500 500;frames 3;screen"));
			Assert.Contains("\"Play starts a race: pick a game mode, then a track.", screens[0]);
			Assert.DoesNotContain("\"Credits\"", screens[0]);
			Assert.DoesNotContain("Play starts a race", screens[1]);
			Assert.Contains("\"Credits\"", screens[1]);
		}

		// The terms page through their pages; accepting shows Next, Back returns to the sign-up chooser.
		[Fact]
		public void TermsPageThroughAndShowNextOnlyOnceAccepted()
		{
			string[] screens = Screens(Play(PlayerRun.NewDataDir(), "tap 40 40;frames 5;tap 100 305;frames 5;tap 650 320;frames 5;screen"
				+ ";tap 850 555;frames 3;screen;tap 300 630;frames 3;screen;tap 100 728;frames 5;screen"));
			Assert.Contains("Label [452 530 120 50] \"1/2\"", screens[0]);
			Assert.Contains("\"These are the terms of use. By registering you accept them.\"", screens[0]);
			Assert.DoesNotContain("\"Next\"", screens[0]);
			Assert.Contains("Button [712 605 200 50] \"Save\"", screens[0]);
			Assert.Contains("Label [452 530 120 50] \"2/2\"", screens[1]);
			Assert.Contains("\"Your nickname and race results are shown to other players in the rankings.\"", screens[1]);
			Assert.Contains("Button [828 698 180 60] \"Next\"", screens[2]);
			Assert.DoesNotContain("\"2/2\"", screens[3]);
			Assert.Contains("\"Log in with your account or register a new one to race online.\"", screens[3]);
		}

		// A stored player whose login brings changed terms sees them; declining deletes the profile.
		[Fact]
		public void DecliningChangedTermsAtLoginDeletesTheProfile()
		{
			string files = PlayerRun.NewDataDir();
			File.WriteAllText(Path.Combine(files, "VersionHistory.xml"), "<VersionHistory><Version number=\"0\" mainbundle=\"0\"/></VersionHistory>");
			string data = PlayerRun.NewDataDir();
			File.WriteAllText(Path.Combine(data, "Profiles.xml"), "<Profiles xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" CurrentProfile=\"0\"><ProfilList>"
				+ "<Profile xsi:type=\"GameProfile\"><Player Nickname=\"vera_9\" Password=\"e52d98c459819a11775936d8dfbb7929\" /></Profile></ProfilList></Profiles>");
			using (Process terms = PlayerRun.StartServer(out string serverArgument, out Task<string> log, "--terms-update --admin vera_9:secret1 --files \"" + files + "\""))
			{
				string[] screens = Screens(PlayerRun.Play(data, "frames 900;screen;tap 100 728;frames 10;screen", serverArgument,
					"-updateserver http://" + serverArgument.Substring("-server ".Length)));
				terms.Kill();
				Assert.Contains("login vera_9: ok", log.Result);
				Assert.Contains("Label [452 530 120 50] \"1/2\"", screens[0]);
				Assert.Contains("Label [152 8 300 24] \"Guest\"", screens[1]);
				Assert.DoesNotContain("vera_9", File.ReadAllText(Path.Combine(data, "Profiles.xml")));
			}
		}

		// News on the main menu fetches the feed from the update server and shows its first ten titles,
		// dragged up to the last, a tap on a title opens its link; a bad feed shows the error item instead.
		[Fact]
		public void NewsShowsTheFeedsFirstTenTitlesAndABadFeedTheErrorItem()
		{
			string files = PlayerRun.NewDataDir();
			File.WriteAllText(Path.Combine(files, "news.xml"), "<rss version=\"2.0\" xmlns:atom=\"http://www.w3.org/2005/Atom\"><channel>"
				+ string.Concat(Enumerable.Range(1, 11).Select(i => "<item><title>Story " + i + "</title><link>http://127.0.0.1/" + i + "</link></item>")) + "</channel></rss>");
			using (Process news = PlayerRun.StartServer(out string serverArgument, out Task<string> log, "--files \"" + files + "\""))
			{
				string[] args = { serverArgument, "-updateserver http://" + serverArgument.Substring("-server ".Length) };
				string good = PlayerRun.Play(PlayerRun.NewDataDir(), "frames 900;tap 880 290;frames 30;screen;drag 500 600 500 300;frames 10;tap 200 630;frames 5", args);
				File.WriteAllText(Path.Combine(files, "news.xml"), "<html>down for maintenance</html>");
				string bad = PlayerRun.Play(PlayerRun.NewDataDir(), "frames 900;tap 880 290;frames 30;screen;tap 300 130;frames 5", args);
				news.Kill();
				Assert.Contains("GET /news.xml", log.Result);
				Assert.Contains("Label [112 100 800 720] \"Story 1\n", good);
				Assert.Contains("Story 10\n", good);
				Assert.DoesNotContain("Story 11", good);
				Assert.Contains("opened http://127.0.0.1/10 (web view)", good);
				Assert.Contains("Label [112 100 800 72] \"The news could not be loaded.", bad);
				Assert.Contains("opened https://www.example.com/en/ (web view)", bad);
			}
		}

		// The top bar shows the nickname, level and coins; added coins count up; Profile and the coins
		// button open their screens. The profile opened a second time is set up again and shows its tab.
		[Fact]
		public void TopBarCountsCoinsUpAndOpensProfileAndCoinsShop()
		{
			string data = PlayerRun.NewDataDir();
			File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), "<ApplicationSettings><GsRuntimeFlags>"
				+ "<boolean>false</boolean><boolean>false</boolean><boolean>false</boolean><boolean>true</boolean></GsRuntimeFlags></ApplicationSettings>");
			// The debug menu's Add 60k Coins, then Profile, Back, Profile again, Back, and the coins button.
			string[] screens = Screens(Play(data, "screen;key F1;frames 3;tap 100 95;frames 3;tap 180 35;frames 3;key F1;frames 15;screen;frames 200;screen"
				+ ";tap 40 40;frames 5;tap 100 728;frames 5;tap 40 40;frames 5;screen;tap 100 728;frames 5;tap 960 40;frames 30;screen"));
			Assert.Contains("Label [152 8 300 24] \"Guest\"", screens[0]);
			Assert.Contains("Label [152 40 40 24] \"01\"", screens[0]);
			Assert.Contains("Label [788 24 120 32] \"500\"", screens[0]);
			Assert.Contains("\"Get booster\"", screens[0]);
			Assert.Matches("Label \\[788 24 120 32\\] \"[0-9],[0-9]{3}\"", screens[1]);
			Assert.Contains("Label [788 24 120 32] \"60,500\"", screens[2]);
			Assert.Contains("\"(*) Profile\"", screens[3]);
			Assert.Contains("Label [72 148 300 32] \"Guest\"", screens[3]);
			Assert.Contains("\"(*) Coins\"", screens[4]);
		}
	}

	// The rules the menu screens rest on, through the game's own classes.
	public class MenuRuleTests
	{
		// The rate prompt's thresholds grow along the series seeded with the first ones at each postponement.
		[Fact]
		public void RatePromptThresholdsFollowTheSeededSeries()
		{
			Assert.Equal(new[] { 7, 14, 21, 35 }, new[] { 1, 2, 3, 4 }.Select(later => PromptManager.Fibonacci(7, later)));
			Assert.Equal(20, PromptManager.Fibonacci(10, 2));
		}

		// A feed keeps its first ten items; content that is not the expected RSS becomes the one error
		// item, linking to the website.
		[Fact]
		public void NewsFeedKeepsTenItemsAndABadFeedBecomesTheErrorItem()
		{
			string items = string.Concat(Enumerable.Range(1, 12).Select(i => "<item><title>News " + i + "</title><link>http://127.0.0.1/news/" + i + "</link></item>"));
			var good = ParseNews("<rss version=\"2.0\" xmlns:atom=\"http://www.w3.org/2005/Atom\"><channel>" + items + "</channel></rss>");
			Assert.Equal(10, good.Count);
			Assert.Equal("News 10", good[9].Title);
			Assert.Equal("http://127.0.0.1/news/1", good[0].Url);

			var bad = ParseNews("<html>down for maintenance</html>");
			Assert.Single(bad);
			Assert.Equal(Client.Localizer.Get("StateMenuMain.NewsContentError"), bad[0].Title);
			Assert.Equal(Client.Localizer.Get("WebsiteUrl"), bad[0].Url);
		}

		private static System.Collections.Generic.List<StateGameMenuLoadingNews.NewsItem> ParseNews(string content)
		{
			string file = Path.Combine(PlayerRun.NewDataDir(), "news.xml");
			File.WriteAllText(file, content);
			StateGameMenuLoadingNews news = new StateGameMenuLoadingNews();
			news.Load(new Uri(file).AbsoluteUri);
			UnityEngine.PlayerLoopHost.RunFrame();
			news.ParseNews();
			return news.NewsItems;
		}
	}
}
