// Stand-in for the Unity engine: Input, holding what the host fed for the current frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		// What the host asked for, applied at the start of the next frame.
		internal sealed class Request
		{
			internal bool touch;
			internal bool click;
			internal Vector2 guiPoint;
			internal KeyCode key;
			internal string text;
			// A mouse button held at guiPoint (no GUI click) until a request with release comes.
			internal bool hold;
			internal bool release;
		}

		internal static readonly List<Request> queued = new List<Request>();
		// The GUI events (in GUI coordinates, y down) the current frame's OnGUI passes get before Repaint.
		internal static readonly List<Event> frameEvents = new List<Event>();
		private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		// Keys the host holds down over frames until it lets them go.
		internal static readonly HashSet<KeyCode> sustained = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		private static readonly List<Touch> touchList = new List<Touch>();
		private static bool mouseHeld;
		private static bool mouseDown;
		private static bool releaseNextFrame;
		private static int nextFingerId;

		public static Vector3 mousePosition { get; private set; }

		public static string inputString { get; private set; } = string.Empty;

		public static Vector3 acceleration { get; internal set; } = new Vector3(0f, 0f, -1f);

		public static Touch[] touches
		{
			get { return touchList.ToArray(); }
		}

		public static int touchCount
		{
			get { return touchList.Count; }
		}

		public static Touch GetTouch(int index)
		{
			return touchList[index];
		}

		public static bool GetKey(KeyCode key)
		{
			return held.Contains(key) || sustained.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return down.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && mouseHeld;
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button == 0 && mouseDown;
		}

		// Releases what was pressed last frame, then presses what the host queued.
		internal static void BeginFrame()
		{
			frameEvents.Clear();
			down.Clear();
			mouseDown = false;
			inputString = string.Empty;
			for (int i = touchList.Count - 1; i >= 0; i--)
			{
				if (touchList[i].phase == TouchPhase.Ended)
				{
					touchList.RemoveAt(i);
				}
				else
				{
					Touch t = touchList[i];
					t.phase = TouchPhase.Ended;
					touchList[i] = t;
				}
			}
			if (releaseNextFrame)
			{
				releaseNextFrame = false;
				mouseHeld = false;
				held.Clear();
			}
			foreach (Request r in queued)
			{
				if (r.touch || r.click)
				{
					Vector2 screenPoint = new Vector2(r.guiPoint.x, Screen.height - r.guiPoint.y);
					mousePosition = new Vector3(screenPoint.x, screenPoint.y, 0f);
					mouseHeld = true;
					mouseDown = true;
					releaseNextFrame = true;
					if (r.touch)
					{
						touchList.Add(new Touch { fingerId = nextFingerId++, phase = TouchPhase.Began, position = screenPoint });
					}
					frameEvents.Add(new Event { type = Event.MouseDown, mousePosition = r.guiPoint });
					frameEvents.Add(new Event { type = Event.MouseUp, mousePosition = r.guiPoint });
				}
				if (r.hold)
				{
					mousePosition = new Vector3(r.guiPoint.x, Screen.height - r.guiPoint.y, 0f);
					mouseDown = !mouseHeld;
					mouseHeld = true;
				}
				if (r.release)
				{
					mouseHeld = false;
				}
				if (r.key != KeyCode.None)
				{
					held.Add(r.key);
					down.Add(r.key);
					releaseNextFrame = true;
					frameEvents.Add(new Event { type = Event.KeyDown, keyCode = r.key });
					frameEvents.Add(new Event { type = EventType.KeyUp, keyCode = r.key });
				}
				if (r.text != null)
				{
					inputString += r.text;
					foreach (char c in r.text)
					{
						frameEvents.Add(new Event { type = Event.KeyDown, character = c });
					}
				}
			}
			queued.Clear();
		}
	}

	// Stand-in for the Unity engine: one finger on the screen (position in screen pixels, y up).
	public struct Touch
	{
		public int fingerId { get; internal set; }

		public TouchPhase phase { get; internal set; }

		public Vector2 position { get; internal set; }
	}
}
