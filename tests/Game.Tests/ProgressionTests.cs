using System.Linq;
using AchievementsAndAds;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Jobs 67-72: XP, levels, rewards, unlocks and achievements, through the game's own classes.
	public class ProgressionTests
	{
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
			Assert.EndsWith(" / " + observer.AchInstances.Count, screen.LabelCount.Text);
			string firstTitle = PlayerLoopHost.LastFrameGui.Select(r => r.ToString()).First(r => r.Contains("AchievementTri"));
			Assert.Contains("AchievementTriRaceFrenzy", firstTitle);
			screen.Close();
		}
			// The level curve: each level costs ExtraXp*(1+XpMultiplier)^(level-1) and LevelForXp
		// inverts the sum (job 67).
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
			// A booster's multiplier is rounded half up before it multiplies the XP (job 68).
			Assert.Equal(2, XpManager.RoundHalfUp(1.5f));
			Assert.Equal(1, XpManager.RoundHalfUp(1.49f));
		}

		// A counting achievement reaches its first stage at its TriggerAtValue, not before (job 71).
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
