using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using AchievementsAndAds;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// XP, levels, rewards, unlocks and achievements, through the game's own classes.
	public class ProgressionTests
	{
		// From the start: the booster bought in the shop and activated counts down in the top bar;
		// on the next start a training race gives twice its XP (505 and the 100 of the distance achievement it reaches), a
		// level-up to level 3 with the rewards of levels 2 and 3, and on OK the unlock overview shows the mode level 3 opens.
		[Fact]
		public void BoostedRacesDoubleTheXpAndLevelUpToTheUnlock()
		{
			string data = RacingTests.DataWithLocalCalendar();
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log))
			{
				string shop = PlayerRun.Play(data, "frames 900;tap 710 40;frames 60;tap 282 395;frames 60;tap 362 594;frames 300;tap 282 255;frames 100;screen", args);
				string race = PlayerRun.Play(data, "frames 900;tap 512 290;frames 60;tap 512 540;frames 120;tap -808 585;frames 300;tap 512 350;frames 300;key Space"
					+ ";frames 1500;screen;click 512 640;frames 60;screen", args);
				server.Kill();
				Assert.Matches("inventory [0-9a-f]+: c,400,XpBooster1,1", log.Result);
				Assert.Matches("Label \\[550 40 100 24\\] \"00h 59m \\d\\ds\"", shop);
				string[] screens = race.Split("ok screen");
				// The level-up is modal: the summary and the top bar behind it are shown disabled.
				Assert.Contains("\"+1210 XP (disabled)\"", screens[0]);
				Assert.Matches("Label \\[550 40 100 24\\] \"00h 5\\dm \\d\\ds \\(disabled\\)\"", screens[0]);
				Assert.Contains("\"Level up!\"", screens[0]);
				Assert.Contains("Label [162 180 700 60] \"03\"", screens[0]);
				Assert.Contains("\"50x\"", screens[0]);
				Assert.Contains("\"250x\"", screens[0]);
				Assert.Contains("\"Unlocked\"", screens[1]);
				Assert.Contains("\"Bonus Cup\"", screens[1]);
			}
		}

		// From the start: a registered player's qualifying race reaches achievements, which
		// go to the server with the race's credit; the profile's achievements tab lists them.
		[Fact]
		public void AchievementsOfAQualifyingRaceGoToTheServerAndShowOnTheProfile()
		{
			string data = RacingTests.DataWithLocalCalendar();
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> log))
			{
				PlayerRun.Play(data, AccountTests.OpenSignup + ";" + AccountTests.Register("ach_1", "secret1"), args);
				string output = PlayerRun.Play(data, "frames 1500;tap 512 290;frames 60;tap 1112 540;frames 300;tap -808 585;frames 300;tap 512 350;frames 1200"
					+ ";key Space;frames 1800;click 512 640;frames 60;tap 40 40;frames 60;tap 324 110;frames 120;screen", args);
				server.Kill();
				// Completed (7) and Professional (30) among them.
				Assert.Matches("achievements ach_1: (\\d+=\\d+,)*7=1\\b", log.Result);
				Assert.Matches("achievements ach_1: (\\d+=\\d+,)*30=1\\b", log.Result);
				Assert.Contains("\"(*) Achievements\"", output);
				Assert.Matches("Label \\[112 150 800 30\\] \"[1-9]\\d* / 41\"", output);
				Assert.Contains("\"Finish 1 races.\"", output);
				// Explorer, started, counts the edition's eight modes (default, the six mini modes and parallel).
				Assert.Contains("\"Finish a race in 8 game modes.\"", output);
			}
		}

		[Fact]
		public void AchievementsScreenListsTheConfiguredAchievementsWithStartedOnesFirst()
		{
			MagicApplication App = FrameworkTests.App;
			State.ar<GameArgumentsBase>().Edition = BuildConfiguration.AppConfigStore.GetSection<XmlAppSectionEditions>().Editions[0];
			// As Game enters them.
			App.AddState(State.ar<AchievementManager>());
			AchievementObserver observer = State.ar<AchievementObserver>();
			App.AddState(observer);
			AchievementTri frenzy = observer.AchInstances.First(a => a.GetName() == "RaceFrenzy");
			State.ar<AchievementManager>().GetStoredValue(frenzy.GetId(), 2);

			StateGameAchievements screen = App.AddState<StateGameAchievements>();
			for (int i = 0; i < 5; i++)
			{
				PlayerLoopHost.RunFrame();
			}
			// Every achievement is listed, the started one first (the most progress).
			// All 41, Explorer and Worldcup with the edition's modes and tracks.
			Assert.Equal(41, observer.AchInstances.Count);
			Assert.EndsWith(" / 41", screen.LabelCount.Text);
			string firstTitle = PlayerLoopHost.LastFrameGui.Select(r => r.ToString()).First(r => r.Contains("[208 198 "));
			Assert.Contains("\"Race frenzy\"", firstTitle);
			screen.Close();
		}
			// The level curve: each level costs ExtraXp*(1+XpMultiplier)^(level-1) and LevelForXp
		// inverts the sum.
		[Fact]
		public void LevelForXpInvertsTheCostOfTheLevels()
		{
			MagicApplication app = FrameworkTests.App;
			XpManager xp = app.AddState(State.ar<XpManager>());
			Assert.Equal(0.0, xp.XpToReachLevel(1));
			for (int level = 2; level <= 50; level++)
			{
				Assert.Equal(xp.XpToReachLevel(level - 1) + xp.XpForLevel(level - 1), xp.XpToReachLevel(level), 3);
				Assert.Equal(level, xp.LevelForXp((int)xp.XpToReachLevel(level) + 10));
				Assert.Equal(level - 1, xp.LevelForXp((int)xp.XpToReachLevel(level) - 10));
			}
			// A booster's multiplier is rounded half up before it multiplies the XP.
			Assert.Equal(2, XpManager.RoundHalfUp(1.5f));
			Assert.Equal(1, XpManager.RoundHalfUp(1.49f));
		}

		// A threshold reached is the level reached, as the debug menu's "Level Up!" grants just the missing
		// XP: 500 is level 2.
		[Fact]
		public void TheXpOfALevelsThresholdIsThatLevel()
		{
			XpManager xp = FrameworkTests.App.AddState(State.ar<XpManager>());
			Assert.Equal(2, xp.LevelForXp(500));
			for (int level = 2; level <= 50; level++)
			{
				Assert.Equal(level, xp.LevelForXp((int)System.Math.Ceiling(xp.XpToReachLevel(level))));
			}
		}

		// Level rewards: a level with fixed rewards gets them, coins merged (50 + 200), whatever another reference
		// scales; any other level rolls rewards until its points (level - 1) are spent: three small ones or one large one.
		[Fact]
		public void LevelRewardsAreFixedOrRolledWithinTheLevelsPoints()
		{
			MagicApplication app = FrameworkTests.App;
			XmlRewards rewards = BuildConfiguration.AppConfigStore.GetSection<XmlRewards>();
			State.ar<ApplicationArguments>().SelectSavedApplicationArguments();
			Assert.Equal(250, Assert.Single(rewards.GetRewards(3)).Quantity);
			// A reference that triples a definition scales its own copy; the level's rewards keep the config's.
			Assert.Equal(150, new XmlRewardDefRef("CoinsSmall") { Quantity = 3 }.Definition.ItemRef.Quantity);
			Assert.Equal(250, Assert.Single(rewards.GetRewards(3)).Quantity);
			int[] rolled = Enumerable.Range(0, 60).Select(i => Assert.Single(rewards.GetRewards(4)).Quantity).Distinct().OrderBy(q => q).ToArray();
			Assert.Equal(new[] { 150, 200 }, rolled);
		}

		// A counting achievement reaches its first stage at its TriggerAtValue, not before.
		[Fact]
		public void ACountingAchievementReachesItsStageAtItsTriggerValue()
		{
			MagicApplication app = FrameworkTests.App;
			State.ar<GameArgumentsBase>().Edition = BuildConfiguration.AppConfigStore.GetSection<XmlAppSectionEditions>().Editions[0];
			app.AddState(State.ar<AchievementManager>());
			AchievementObserver observer = app.AddState(State.ar<AchievementObserver>());
			AchievementTri crashes = observer.AchInstances.First(a => a.GetName() == "Crashes");
			int trigger = crashes.GetXml().TriggerAtValue;
			Assert.True(trigger > 1);
			for (int i = 1; i < trigger; i++)
			{
				State.ar<AchievementManager>().GetStoredValue(crashes.GetId(), 1);
				Assert.False(crashes.UpdateStage());
			}
			State.ar<AchievementManager>().GetStoredValue(crashes.GetId(), 1);
			Assert.True(crashes.UpdateStage());
			Assert.Equal(global::App.Ui.AchievementLevel.aWf, crashes.GetStage());
		}
	}
}
