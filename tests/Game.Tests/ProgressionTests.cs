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
	}
}
