using System;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace i
{
	/// <summary>
	/// An on/off switch made of a canvas: its buttons toggle the value and call the action; the
	/// canvas's "ImageOn" / "ImageOff" controls, where the layout has them, show the value.
	/// </summary>
	public class GhostToggleControl
	{
		private readonly Magic.Gui.Unity.Controls.Canvas canvas;
		private readonly Action onToggle;

		public bool Value { get; private set; }

		public GhostToggleControl(Magic.Gui.Unity.Controls.Canvas canvas, Action onToggle)
		{
			this.canvas = canvas;
			this.onToggle = onToggle;
			foreach (Button button in canvas.GetAllControlsByType<Button>())
			{
				button.OnAction = OnClicked;
			}
			Show();
		}

		/// <summary>Shows the value without calling the action.</summary>
		public void SetToggleValue(bool value)
		{
			Value = value;
			Show();
		}

		public void B(bool value) { SetToggleValue(value); }

		/// <summary>Fades the switch (0 transparent, 1 opaque).</summary>
		public void A(float alpha)
		{
			foreach (Control control in canvas.GetAllControlsByType<Control>())
			{
				Color color = control.Color;
				color.a = alpha;
				control.Color = color;
			}
		}

		public void SetEnabled(bool enabled)
		{
			canvas.SetEnabled(enabled);
		}

		private void OnClicked(Button button)
		{
			Value = !Value;
			Show();
			if (onToggle != null)
			{
				onToggle();
			}
		}

		private void Show()
		{
			Control on = canvas.GetControlById<Control>("ImageOn");
			Control off = canvas.GetControlById<Control>("ImageOff");
			if (on != null)
			{
				on.Visible = Value;
			}
			if (off != null)
			{
				off.Visible = !Value;
			}
		}
	}
}
