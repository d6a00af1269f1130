// Stand-in for the Unity engine: GUI styles and the skin that holds them (data only; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIStyle
	{
		public GUIStyle()
		{
		}

		// A copy of another style; a missing style gives a plain new one.
		public GUIStyle(GUIStyle other)
		{
			if (other == null)
			{
				return;
			}
			this.name = other.name;
			this.normal = other.normal.Copy();
			this.hover = other.hover.Copy();
			this.active = other.active.Copy();
			this.focused = other.focused.Copy();
			this.onNormal = other.onNormal.Copy();
			this.border = CopyOffset(other.border);
			this.padding = CopyOffset(other.padding);
			this.alignment = other.alignment;
			this.font = other.font;
			this.fontSize = other.fontSize;
			this.fontStyle = other.fontStyle;
		}

		private static RectOffset CopyOffset(RectOffset o)
		{
			return new RectOffset { left = o.left, right = o.right, top = o.top, bottom = o.bottom };
		}

		public string name { get; set; } = string.Empty;

		public GUIStyleState normal { get; set; } = new GUIStyleState();

		public GUIStyleState hover { get; set; } = new GUIStyleState();

		public GUIStyleState active { get; set; } = new GUIStyleState();

		public GUIStyleState focused { get; set; } = new GUIStyleState();

		public GUIStyleState onNormal { get; set; } = new GUIStyleState();

		public RectOffset border { get; set; } = new RectOffset();

		public RectOffset padding { get; set; } = new RectOffset();

		public TextAnchor alignment { get; set; }

		public Font font { get; set; }

		public int fontSize { get; set; }

		public FontStyle fontStyle { get; set; }

	}

	// Stand-in for the Unity engine: the background and text colour of one state of a style.
	public class GUIStyleState
	{
		public Texture2D background { get; set; }

		public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);

		internal GUIStyleState Copy()
		{
			return new GUIStyleState { background = this.background, textColor = this.textColor };
		}
	}

	// Stand-in for the Unity engine: the skin's text-field colours.
	public sealed class GUISettings
	{
		public Color cursorColor { get; set; } = new Color(1f, 1f, 1f, 1f);

		public Color selectionColor { get; set; } = new Color(0.5f, 0.5f, 1f, 1f);
	}

	// Stand-in for the Unity engine: a set of named styles.
	public sealed class GUISkin : ScriptableObject
	{
		public GUIStyle label { get; set; } = new GUIStyle { name = "label" };

		public GUIStyle button { get; set; } = new GUIStyle { name = "button" };

		public GUIStyle box { get; set; } = new GUIStyle { name = "box" };

		public GUIStyle textField { get; set; } = new GUIStyle { name = "textfield" };

		public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

		public GUISettings settings { get; } = new GUISettings();

		// The built-in or custom style of that name (ignoring case), or null.
		public GUIStyle FindStyle(string styleName)
		{
			List<GUIStyle> all = new List<GUIStyle> { this.label, this.button, this.box, this.textField };
			all.AddRange(this.customStyles);
			foreach (GUIStyle style in all)
			{
				if (style != null && string.Equals(style.name, styleName, System.StringComparison.OrdinalIgnoreCase))
				{
					return style;
				}
			}
			return null;
		}
	}

	// Stand-in for the Unity engine: a font asset (only its name is kept).
	public class Font : Object
	{
	}
}
