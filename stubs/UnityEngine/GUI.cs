// Stand-in for the Unity engine: immediate-mode GUI; what it draws is recorded per frame and clicks hit its rects.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		private static readonly List<PlayerLoopHost.GuiRecord> drawing = new List<PlayerLoopHost.GuiRecord>();
		internal static List<PlayerLoopHost.GuiRecord> lastFrame = new List<PlayerLoopHost.GuiRecord>();
		internal static readonly Dictionary<int, string> controlNames = new Dictionary<int, string>();
		private static string nextControlName;
		private static bool focusClaimed;

		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

		public static bool enabled { get; set; } = true;

		public static GUISkin skin { get; set; } = new GUISkin();

		private static bool Repainting
		{
			get { return Event.current != null && Event.current.type == Event.Repaint; }
		}

		private static void Record(string kind, Rect rect, string text)
		{
			if (Repainting)
			{
				drawing.Add(new PlayerLoopHost.GuiRecord(kind, rect, enabled ? text : text + " (disabled)"));
			}
		}

		// A new control: takes an id and the name given by SetNextControlName.
		private static int NewControl()
		{
			int id = GUIUtility.GetControlID(FocusType.Keyboard);
			if (nextControlName != null)
			{
				controlNames[id] = nextControlName;
				nextControlName = null;
			}
			return id;
		}

		public static void Label(Rect position, string text)
		{
			Record("Label", position, text);
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			Record("Label", position, text);
		}

		public static void Box(Rect position, string text)
		{
			Record("Box", position, text);
		}

		public static void Box(Rect position, string text, GUIStyle style)
		{
			Record("Box", position, text);
		}

		public static bool Button(Rect position, string text)
		{
			return Button(position, text, skin.button);
		}

		// A press inside the rect makes the button the hot control; true in the pass of the release
		// (mouse up) inside it when the press began on it, while the GUI is enabled.
		public static bool Button(Rect position, string text, GUIStyle style)
		{
			int id = NewControl();
			Record("Button", position, text);
			Event e = Event.current;
			if (enabled && e != null && position.Contains(e.mousePosition))
			{
				if (e.type == Event.MouseDown)
				{
					GUIUtility.hotControl = id;
					e.Use();
				}
				else if (e.type == Event.MouseUp && GUIUtility.hotControl == id)
				{
					e.Use();
					return true;
				}
			}
			return false;
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			DrawTexture(position, image, (ScaleMode)0);
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
		{
			Record("Texture", position, image != null ? image.name : string.Empty);
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend)
		{
			DrawTexture(position, image, scaleMode);
		}

		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect)
		{
			DrawTexture(position, image, scaleMode);
		}

		public static string TextField(Rect position, string text)
		{
			return TextField(position, text, skin.textField);
		}

		public static string TextField(Rect position, string text, GUIStyle style)
		{
			return EditField("TextField", position, text, '\0');
		}

		public static string PasswordField(Rect position, string password, char maskChar)
		{
			return PasswordField(position, password, maskChar, skin.textField);
		}

		public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style)
		{
			return EditField("PasswordField", position, password, maskChar);
		}

		// A click inside gives the field the keyboard; typed characters go to the field holding it.
		private static string EditField(string kind, Rect position, string text, char maskChar)
		{
			int id = NewControl();
			text = text ?? string.Empty;
			Event e = Event.current;
			if (enabled && e != null)
			{
				if (e.type == Event.MouseDown && position.Contains(e.mousePosition))
				{
					GUIUtility.keyboardControl = id;
					focusClaimed = true;
				}
				else if (e.type == Event.KeyDown && e.character != '\0' && GUIUtility.keyboardControl == id)
				{
					if (e.character == '\b')
					{
						text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
					}
					else if (e.character != '\n' && e.character != '\r')
					{
						text += e.character;
					}
					e.Use();
				}
			}
			string shown = maskChar != '\0' ? new string(maskChar, text.Length) : text;
			Record(kind, position, GUIUtility.keyboardControl == id ? shown + "|" : shown);
			return text;
		}

		public static void SetNextControlName(string name)
		{
			nextControlName = name;
		}

		public static string GetNameOfFocusedControl()
		{
			return controlNames.TryGetValue(GUIUtility.keyboardControl, out string name) ? name : string.Empty;
		}

		public static void FocusControl(string name)
		{
			GUIUtility.keyboardControl = 0;
			foreach (KeyValuePair<int, string> pair in controlNames)
			{
				if (pair.Value == name)
				{
					GUIUtility.keyboardControl = pair.Key;
				}
			}
		}

		// One OnGUI pass per input event of the frame, then the Repaint pass whose drawing is kept.
		// A press (mouse down) that comes first has its pass before the frame's updates, on what the
		// last frame showed (firstPress); the other events theirs after them.
		internal static void RunPasses(List<MonoBehaviour> scripts, bool firstPress)
		{
			int pressed = Input.frameEvents.Count > 0 && Input.frameEvents[0].type == Event.MouseDown ? 1 : 0;
			List<Event> events = firstPress ? Input.frameEvents.GetRange(0, pressed) : Input.frameEvents.GetRange(pressed, Input.frameEvents.Count - pressed);
			if (!firstPress)
			{
				events.Add(new Event { type = Event.Repaint });
			}
			foreach (Event e in events)
			{
				EventType kind = e.type;
				Event.current = e;
				GUIUtility.BeginPass();
				controlNames.Clear();
				focusClaimed = false;
				if (kind == Event.Repaint)
				{
					drawing.Clear();
				}
				foreach (MonoBehaviour mb in scripts)
				{
					if (mb && mb.enabled && mb.gameObject.activeInHierarchy)
					{
						color = new Color(1f, 1f, 1f, 1f);
						enabled = true;
						PlayerLoop.CallMessage(mb, "OnGUI");
					}
				}
				if (kind == Event.Repaint)
				{
					GUIElement.RecordAll(drawing);
					lastFrame = new List<PlayerLoopHost.GuiRecord>(drawing);
				}
				if (kind == Event.MouseDown && !focusClaimed)
				{
					GUIUtility.keyboardControl = 0;
				}
				if (kind == Event.MouseUp)
				{
					GUIUtility.hotControl = 0;
				}
			}
		}
	}

	// Stand-in for the Unity engine: control ids, keyboard focus and per-control state objects.
	public static class GUIUtility
	{
		private static readonly Dictionary<KeyValuePair<System.Type, int>, object> stateObjects = new Dictionary<KeyValuePair<System.Type, int>, object>();
		private static int nextId = 1;

		public static int keyboardControl { get; set; }

		public static int hotControl { get; set; }

		internal static void BeginPass()
		{
			nextId = 1;
		}

		// Ids are handed out in call order, so the same layout gets the same ids in every pass.
		public static int GetControlID(FocusType focus)
		{
			return nextId++;
		}

		public static object GetStateObject(System.Type t, int controlID)
		{
			KeyValuePair<System.Type, int> key = new KeyValuePair<System.Type, int>(t, controlID);
			if (!stateObjects.TryGetValue(key, out object state))
			{
				state = System.Activator.CreateInstance(t);
				stateObjects[key] = state;
			}
			return state;
		}
	}

	// Stand-in for the Unity engine: caret and selection of the text field that has the keyboard.
	public class TextEditor
	{
		public int pos { get; set; }

		public int selectPos { get; set; }

		public void SelectNone()
		{
			this.selectPos = this.pos;
		}

		public void OnLostFocus()
		{
			this.SelectNone();
		}
	}
}
