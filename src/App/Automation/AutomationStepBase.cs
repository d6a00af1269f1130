using System;
using System.Collections.Generic;
using Testing;

namespace App.Automation
{
	/// <summary>
	/// A scripted UI run: A(context) gives the ordered steps, A(message) tells which log messages
	/// are expected, and A(step, index), called for each step, may insert steps (A(list)) that run
	/// right after it.
	/// </summary>
	public abstract class AutomationStepBase
	{
		private readonly List<TestAction> insertedSteps = new List<TestAction>();

		public abstract List<TestAction> A(AutomationContext context);

		public abstract bool A(string message);

		public abstract void A(TestAction step, int index);

		/// <summary>Queues steps to run after the current one.</summary>
		protected void A(List<TestAction> steps)
		{
			insertedSteps.AddRange(steps);
		}

		/// <summary>The steps queued since the last call.</summary>
		public List<TestAction> TakeInsertedSteps()
		{
			List<TestAction> steps = new List<TestAction>(insertedSteps);
			insertedSteps.Clear();
			return steps;
		}

		/// <summary>Whether a step could act now: the state is active (and has the control).</summary>
		protected static class StepTargetChecker
		{
			public static bool A(Type stateType)
			{
				return A(stateType, null);
			}

			public static bool A(Type stateType, string controlId)
			{
				State state = UnityEngine.Object.FindObjectOfType(stateType) as State;
				if (state == null || !state.IsActive() || !state.IsLateEnabled)
				{
					return false;
				}
				return controlId == null || (state.RootControl != null && state.RootControl.GetControlById<Magic.Gui.Unity.Controls.Control>(controlId) != null);
			}
		}
	}

	/// <summary>The account an automated run registers with.</summary>
	public class AutomationContext
	{
		public string Nickname;
		public string Password;
		public string Email;

		public AutomationContext(string nickname, string password, string email)
		{
			Nickname = nickname;
			Password = password;
			Email = email;
		}

		public string A() { return Email; }
		public string B() { return Nickname; }
		public string a() { return Password; }
	}
}
