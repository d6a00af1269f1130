using System;
using Magic.Gui.Unity.Controls;
using Testing;
using UnityEngine;

namespace App
{
	/// <summary>Base of the scripted steps that act on a control of the active state, found by its id.</summary>
	public abstract class ControlStep<T> : TestAction where T : Control
	{
		protected readonly string controlId;

		protected ControlStep(Type stateType, string controlId, string label, float timeout) : base(stateType, timeout, label)
		{
			this.controlId = controlId;
		}

		/// <summary>Succeeds once the state is active and its control is shown and enabled, after acting on it.</summary>
		protected override void Evaluate(out bool DoSuccess, out bool DoFailure, jM TRACE)
		{
			DoFailure = false;
			DoSuccess = false;
			State state = FindActiveState();
			if (state == null || state.RootControl == null)
			{
				return;
			}
			T control = state.RootControl.GetControlById<T>(controlId);
			if (control != null && control.IsVisibleInTree && control.IsEnabled)
			{
				Act(control);
				DoSuccess = true;
			}
		}

		protected abstract void Act(T control);
	}

	/// <summary>Presses the button with the id.</summary>
	public class ButtonClickStep : ControlStep<Button>
	{
		public ButtonClickStep(Type stateType, string buttonId, string label, float timeout) : base(stateType, buttonId, label, timeout)
		{
		}

		protected override void Act(Button control)
		{
			control.Press();
		}
	}

	/// <summary>Presses the swipe button with the id (one page further).</summary>
	public class SwipeStep : ButtonClickStep
	{
		public SwipeStep(Type stateType, string buttonId, string label, float timeout) : base(stateType, buttonId, label, timeout)
		{
		}
	}

	/// <summary>Selects the radio button with the id.</summary>
	public class RadioButtonStep : ControlStep<RadioButton>
	{
		public RadioButtonStep(Type stateType, string buttonId, string label, float timeout) : base(stateType, buttonId, label, timeout)
		{
		}

		protected override void Act(RadioButton control)
		{
			control.Press();
		}
	}

	/// <summary>Types the text into the text input with the id.</summary>
	public class TextInputStep : ControlStep<TextInput>
	{
		private readonly object text;

		public TextInputStep(Type stateType, string inputId, object text, string label, float timeout) : base(stateType, inputId, label, timeout)
		{
			this.text = text;
		}

		protected override void Act(TextInput control)
		{
			control.SetText(Convert.ToString(text));
		}
	}

	/// <summary>Base of the steps that run once the state is active.</summary>
	public abstract class StateStep : TestAction
	{
		protected StateStep(Type stateType, string label, float timeout) : base(stateType, timeout, label)
		{
		}

		protected override void Evaluate(out bool DoSuccess, out bool DoFailure, jM TRACE)
		{
			DoFailure = false;
			DoSuccess = FindActiveState() != null && Run(TRACE);
		}

		/// <summary>Does the step with the state active; true when it is done.</summary>
		protected abstract bool Run(jM trace);
	}

	/// <summary>Calls the action.</summary>
	public class ActionStep : StateStep
	{
		private readonly Action action;

		public ActionStep(Type stateType, Action action, string label, float timeout) : base(stateType, label, timeout)
		{
			this.action = action;
		}

		protected override bool Run(jM trace)
		{
			action();
			return true;
		}
	}

	/// <summary>Waits the given seconds with the state active.</summary>
	public class DelayStep : StateStep
	{
		private readonly float delay;
		private float since = -1f;

		public DelayStep(Type stateType, float delay, string label, float timeout) : base(stateType, label, timeout)
		{
			this.delay = delay;
		}

		protected override bool Run(jM trace)
		{
			if (since < 0f)
			{
				since = Time.realtimeSinceStartup;
			}
			return Time.realtimeSinceStartup - since >= delay;
		}
	}

	/// <summary>Sends a key press to the states (Escape as the back key; None as a tap).</summary>
	public class KeyPressStep : StateStep
	{
		private readonly KeyCode key;

		public KeyPressStep(Type stateType, KeyCode key, string label, float timeout) : base(stateType, label, timeout)
		{
			this.key = key;
		}

		protected override bool Run(jM trace)
		{
			Client.KeyBinding binding = key == KeyCode.Escape ? (Client.KeyBinding)new Client.EscapeKeyBinding() : new Client.PressedKeyBinding(key);
			binding.IsPressed = true;
			ControlNode.Broadcast(binding, true);
			return true;
		}
	}

	/// <summary>Measures the frame rate over the given seconds and records it as "&lt;prefix&gt;FPS".</summary>
	public class FpsCheckStep : StateStep
	{
		private readonly float duration;
		private readonly string prefix;
		private float since = -1f;
		private int frames;

		public FpsCheckStep(Type stateType, float duration, string prefix, string label, float timeout) : base(stateType, label, timeout)
		{
			this.duration = duration;
			this.prefix = prefix;
		}

		protected override bool Run(jM trace)
		{
			if (since < 0f)
			{
				since = Time.realtimeSinceStartup;
				frames = Time.frameCount;
				return false;
			}
			float elapsed = Time.realtimeSinceStartup - since;
			if (elapsed < duration)
			{
				return false;
			}
			trace.A(FormatStatistic(prefix + "FPS", Convert.ToString((Time.frameCount - frames) / elapsed)));
			return true;
		}
	}

	/// <summary>Records the managed memory in use (KB) as "&lt;prefix&gt;MEM".</summary>
	public class MemoryCheckStep : StateStep
	{
		private readonly string prefix;

		public MemoryCheckStep(Type stateType, string prefix, string label, float timeout) : base(stateType, label, timeout)
		{
			this.prefix = prefix;
		}

		protected override bool Run(jM trace)
		{
			trace.A(FormatStatistic(prefix + "MEM", Convert.ToString(GC.GetTotalMemory(false) / 1024)));
			return true;
		}
	}
}
