using System;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace i
{
	/// <summary>
	/// A colour wheel: the point pressed in the active area sets hue (angle round the wheel's
	/// centre, 0..1) and saturation (distance from it); the slider sets the brightness within ayU.
	/// The picker image marks the chosen point. Changes are reported to the callback.
	/// </summary>
	public class ColorPicker
	{
		/// <summary>A value range.</summary>
		public class Range
		{
			public float Min;
			public float Max = 1f;

			public void Set(float min, float max)
			{
				Min = min;
				Max = max;
			}
		}

		private readonly Image wheel;
		private readonly Image marker;
		private readonly Slider brightness;
		private readonly Magic.Gui.Unity.Controls.Canvas activeArea;
		private readonly Action<Color> changed;
		private HsvColor color = new HsvColor(0f, 0f, 1f, 1f);
		private bool dragging;

		/// <summary>The brightness range the slider spans.</summary>
		public Range ayU = new Range();

		/// <summary>Whether the wheel takes input.</summary>
		public bool ayu = true;

		public ColorPicker(Image wheel, Image marker, Slider brightness, Magic.Gui.Unity.Controls.Canvas activeArea, Action<Color> changed)
		{
			this.wheel = wheel;
			this.marker = marker;
			this.brightness = brightness;
			this.activeArea = activeArea;
			this.changed = changed;
		}

		/// <summary>The chosen colour.</summary>
		public Color A()
		{
			return color.ToColor();
		}

		/// <summary>Shows the colour: marker on the wheel, brightness on the slider.</summary>
		public void A(Color value)
		{
			color = HsvColor.FromRgb(value);
			float span = ayU.Max - ayU.Min;
			if (brightness != null)
			{
				brightness.Value = span > 0f ? Mathf.Clamp01((color.Brightness - ayU.Min) / span) : 0f;
			}
			PlaceMarker();
		}

		/// <summary>The colour as a swatch shows it (opaque).</summary>
		public Color a(Color value)
		{
			value.a = 1f;
			return value;
		}

		public Color a()
		{
			return a(A());
		}

		/// <summary>True while a press that began on the wheel is held.</summary>
		public bool B()
		{
			return dragging;
		}

		/// <summary>Reads the pointer and the slider; call once a frame.</summary>
		public void Update()
		{
			bool down = Input.GetMouseButton(0) || Input.touchCount > 0;
			Vector2 point = Control.PointerPosition();
			if (!down)
			{
				dragging = false;
			}
			else if (!dragging && ayu && activeArea.IsVisibleInTree && activeArea.ScreenRect.Contains(point))
			{
				dragging = true;
			}
			bool modified = false;
			if (dragging)
			{
				Rect rect = wheel.ScreenRect;
				Vector2 offset = point - rect.center;
				float radius = Mathf.Min(rect.width, rect.height) * 0.5f;
				if (radius > 0f)
				{
					color.Hue = ((Mathf.Atan2(-offset.y, offset.x) / (2f * Mathf.PI)) + 1f) % 1f;
					color.Saturation = Mathf.Clamp01(offset.magnitude / radius);
					modified = true;
				}
			}
			if (brightness != null)
			{
				float value = Mathf.Lerp(ayU.Min, ayU.Max, brightness.Value);
				modified = modified || value != color.Brightness;
				color.Brightness = value;
			}
			if (modified)
			{
				PlaceMarker();
				if (changed != null)
				{
					changed(A());
				}
			}
		}

		private void PlaceMarker()
		{
			if (marker == null || wheel == null)
			{
				return;
			}
			Rect wheelRect = wheel.LocalRect;
			Rect markerRect = marker.LocalRect;
			float radius = Mathf.Min(wheelRect.width, wheelRect.height) * 0.5f * color.Saturation;
			float angle = color.Hue * 2f * Mathf.PI;
			marker.SetX(wheelRect.x + wheelRect.width * 0.5f + Mathf.Cos(angle) * radius - markerRect.width * 0.5f);
			marker.SetY(wheelRect.y + wheelRect.height * 0.5f - Mathf.Sin(angle) * radius - markerRect.height * 0.5f);
		}
	}
}
