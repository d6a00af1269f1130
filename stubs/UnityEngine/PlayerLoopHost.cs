// Stand-in for the Unity engine: the host side of the player (what the start program sets, feeds and reads).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class PlayerLoopHost
	{
		// One thing the GUI drew in a frame: its kind (Label, Button, Box, Texture, TextField, ...), rect and text.
		public sealed class GuiRecord
		{
			public GuiRecord(string kind, Rect rect, string text)
			{
				this.Kind = kind;
				this.Rect = rect;
				this.Text = text ?? string.Empty;
			}

			public string Kind { get; private set; }

			public Rect Rect { get; private set; }

			public string Text { get; private set; }

			public override string ToString()
			{
				return string.Format(CultureInfo.InvariantCulture, "{0} [{1} {2} {3} {4}] \"{5}\"", this.Kind, this.Rect.x, this.Rect.y, this.Rect.width, this.Rect.height, this.Text);
			}
		}

		// The game's own command line (the player's arguments that are not its flags).
		public static string[] CommandLineArgs { get; set; } = new string[0];

		// The folder Resources and asset bundles read from (the repo's Assets/); also Application.dataPath.
		public static string AssetsRoot { get; private set; } = "Assets";

		public static void SetAssetsRoot(string path)
		{
			AssetsRoot = Path.GetFullPath(path);
			Application.dataPath = AssetsRoot;
		}

		public static void SetDataPath(string path)
		{
			Application.persistentDataPath = Path.GetFullPath(path);
		}

		public static void SetPlatform(RuntimePlatform platform)
		{
			Application.platform = platform;
		}

		public static void SetScreenSize(int width, int height)
		{
			Screen.width = width;
			Screen.height = height;
		}

		// The root object the scene would hold: it survives level loads, and the component wakes now.
		public static GameObject CreateRoot(string name, Type rootComponent)
		{
			GameObject root = new GameObject(name);
			root.keepOnLoad = true;
			if (rootComponent != null)
			{
				root.AddComponent(rootComponent);
			}
			return root;
		}

		public static void RunFrame()
		{
			PlayerLoop.RunFrame();
		}

		// A touch (also seen as a mouse click) at a GUI point: pixels from the top-left; it lands on the next frame.
		public static void Tap(float x, float y)
		{
			Input.queued.Add(new Input.Request { touch = true, guiPoint = new Vector2(x, y) });
		}

		public static void Click(float x, float y)
		{
			Input.queued.Add(new Input.Request { click = true, guiPoint = new Vector2(x, y) });
		}

		// A drag with the mouse button held: pressed at the first point, moved to the second on the next frame, released on the one after.
		public static void Drag(float x1, float y1, float x2, float y2)
		{
			Input.queued.Add(new Input.Request { hold = true, guiPoint = new Vector2(x1, y1) });
			RunFrame();
			Input.queued.Add(new Input.Request { hold = true, guiPoint = new Vector2(x2, y2) });
			RunFrame();
			Input.queued.Add(new Input.Request { release = true });
		}

		public static void Key(KeyCode key)
		{
			Input.queued.Add(new Input.Request { key = key });
		}

		// A key held from the next frame on (pressed down on that frame) until Release.
		public static void Hold(KeyCode key)
		{
			Input.queued.Add(new Input.Request { key = key });
			Input.sustained.Add(key);
		}

		public static void Release(KeyCode key)
		{
			Input.sustained.Remove(key);
		}

		// The device's tilt (Input.acceleration, in g).
		public static void Tilt(float x, float y, float z)
		{
			Input.acceleration = new Vector3(x, y, z);
		}

		public static void Type(string text)
		{
			Input.queued.Add(new Input.Request { text = text });
		}

		public static IList<GuiRecord> LastFrameGui
		{
			get { return GUI.lastFrame.AsReadOnly(); }
		}

		public static bool QuitRequested
		{
			get { return Application.quitRequested; }
		}

		public static IList<string> OpenedUrls
		{
			get { return Application.openedUrls.AsReadOnly(); }
		}

		// What the engine does when the player closes: OnApplicationQuit to every script, then PlayerPrefs are written.
		public static void Shutdown()
		{
			foreach (GameObject go in PlayerLoop.AllObjects())
			{
				foreach (Component c in go.components.ToArray())
				{
					if (c is MonoBehaviour)
					{
						PlayerLoop.CallMessage(c, "OnApplicationQuit");
					}
				}
			}
			PlayerPrefs.Save();
		}
	}
}
