using System;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// A horizontal slider from Min to Max ("minimum"/"maximum" in the layout); a click or drag on
	/// it sets the value at that point and calls OnSliderChangedHandler.
	/// </summary>
	public class Slider : Control
	{
		public float Min;
		public float Max = 1f;
		public Action<Slider> OnSliderChangedHandler;
		private float value;

		public Slider(State state, XmlNode node)
			: base(state, node, "box")
		{
		}

		public Slider(Slider other)
			: base(other)
		{
			this.Min = other.Min;
			this.Max = other.Max;
			this.value = other.value;
		}

		public override void Load()
		{
			base.Load();
			float? min, max, start;
			GuiReader.GetFloat(this.Model, "minimum", out min);
			GuiReader.GetFloat(this.Model, "maximum", out max);
			GuiReader.GetFloat(this.Model, "value", out start);
			this.Min = min ?? 0f;
			this.Max = max ?? 1f;
			this.value = Mathf.Clamp(start ?? this.Min, this.Min, this.Max);
		}

		public float Value
		{
			get { return this.value; }
			set { this.value = Mathf.Clamp(value, Mathf.Min(this.Min, this.Max), Mathf.Max(this.Min, this.Max)); }
		}

		public override void Draw()
		{
			base.Draw();
			// A click on the slider (GUI.Button's click) sets the value at the clicked point.
			if (GUI.Button(this.screenRect, this.value.ToString("0.##"), this.CurrentStyle) && this.screenRect.width > 0f)
			{
				Event e = Event.current;
				this.Value = Mathf.Lerp(this.Min, this.Max, (e.mousePosition.x - this.screenRect.x) / this.screenRect.width);
				if (this.OnSliderChangedHandler != null)
				{
					this.OnSliderChangedHandler(this);
				}
			}
		}

		// Other names of Value and of the change handler.
		public float HandlePosition { get { return Value; } set { Value = value; } }
		public Action<Slider> Change { get { return OnSliderChangedHandler; } set { OnSliderChangedHandler = value; } }
	}
}
