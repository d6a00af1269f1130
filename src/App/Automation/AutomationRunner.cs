using System.Collections.Generic;
using Testing;

namespace App.Automation
{
	/// <summary>
	/// Runs the scripted UI steps when the game is started with -runcheck: each frame the current
	/// step is checked until it succeeds (the next one follows, after any steps the script inserts
	/// for it) or fails (the run stops). Every result and measurement goes to the log, and the
	/// run's account is rc plus the start time (a nickname has 3 to 13 characters). Before the script, every configured game server
	/// must answer (ServerAvailabilityTest).
	/// </summary>
	public class AutomationRunner : State
	{
		private AutomationStepBase script;
		private List<TestAction> steps;
		private int index;
		private readonly jM trace = new jM();
		private const string LevelUpLabel = "confirming the level-up";
		private bool levelUpConfirmed;

		public static bool IsRequested()
		{
			return Client.Logger.HasArgument("-runcheck");
		}

		public override void OnEnter()
		{
			base.OnEnter();
			string nickname = "rc" + System.DateTime.UtcNow.ToString("MMddHHmmss");
			script = new UiAutomationSteps();
			steps = script.A(new AutomationContext(nickname, "runcheck", nickname + "@example.invalid"));
			// The smoke check comes first: every configured game server answers.
			steps.Insert(0, new ServerAvailabilityTest());
			index = 0;
			Client.Logger.Log("RunCheck: " + steps.Count + " steps");
		}

		public override void UpdateOrdered()
		{
			base.UpdateOrdered();
			if (steps == null || index >= steps.Count)
			{
				return;
			}
			// A level-up screen opens over any screen when XP crosses a level (a race's achievements); the
			// script has no step for it, so the run confirms it first, once, as a player would.
			State levelUp = UnityEngine.Object.FindObjectOfType(typeof(StateGameLevelUp)) as State;
			bool levelUpShown = levelUp != null && levelUp.IsActive();
			if (levelUpShown && !levelUpConfirmed && steps[index].GetLabel() != LevelUpLabel)
			{
				steps.Insert(index, new ButtonClickStep(typeof(StateGameLevelUp), "ButtonOk", LevelUpLabel, 60f));
			}
			levelUpConfirmed &= levelUpShown;
			TestAction step = steps[index];
			bool success;
			bool failure;
			step.Check(out success, out failure, trace);
			foreach (string line in trace.Lines)
			{
				Client.Logger.Log(line);
			}
			trace.Lines.Clear();
			if (failure)
			{
				Client.Logger.Error("RunCheck failed at step " + (index + 1) + ": " + step.Describe());
				steps = null;
				return;
			}
			if (!success)
			{
				return;
			}
			Client.Logger.Log("RunCheck step " + (index + 1) + " done: " + step.Describe());
			levelUpConfirmed |= step.GetLabel() == LevelUpLabel;
			script.A(step, index);
			steps.InsertRange(index + 1, script.TakeInsertedSteps());
			index++;
			if (index == steps.Count)
			{
				Client.Logger.Log("RunCheck finished");
			}
		}
	}
}
