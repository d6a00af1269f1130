// Stands in for the Unity player: creates the root GameObject with the game's root component, runs the frame loop,
// and takes commands on standard input (frames N, screen, tap X Y, click X Y, drag X1 Y1 X2 Y2, key NAME, hold NAME N, tilt X Y Z, type TEXT,
// push TITLE;TEXT, plugins [NAME], quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

internal static class Program
{
	private static int Main(string[] args)
	{
		string dataDir = null;
		string platformName = "WindowsPlayer";
		string rootName = "MobileGame";
		List<string> gameArgs = new List<string>();
		List<string> sceneValues = new List<string>();
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--data" && i + 1 < args.Length)
			{
				dataDir = args[++i];
			}
			else if (args[i] == "--platform" && i + 1 < args.Length)
			{
				platformName = args[++i];
			}
			else if (args[i] == "--root" && i + 1 < args.Length)
			{
				rootName = args[++i];
			}
			else if (args[i] == "--set" && i + 1 < args.Length)
			{
				sceneValues.Add(args[++i]);
			}
			else
			{
				gameArgs.Add(args[i]);
			}
		}

		if (!Enum.TryParse(platformName, true, out RuntimePlatform platform) || !Enum.IsDefined(typeof(RuntimePlatform), platform))
		{
			Console.Error.WriteLine("unknown platform: " + platformName + " (one of " + string.Join(", ", Enum.GetNames(typeof(RuntimePlatform))) + ")");
			return 2;
		}

		string repo = FindRepoRoot();
		PlayerLoopHost.CommandLineArgs = gameArgs.ToArray();
		PlayerLoopHost.SetPlatform(platform);
		PlayerLoopHost.SetAssetsRoot(Path.Combine(repo, "Assets"));
		PlayerLoopHost.SetDataPath(dataDir ?? Path.Combine(repo, "data"));
		Directory.CreateDirectory(Application.persistentDataPath);

		Type rootType = FindRootType(rootName);
		if (rootType == null)
		{
			Console.WriteLine("root component " + rootName + " is not in the build; running the empty loop");
		}
		GameObject rootObject = PlayerLoopHost.CreateRoot(rootName, rootType);
		// As the scene's saved values would: --set FIELD=VALUE sets a public field of the root component (e.g. StartMode).
		foreach (string sceneValue in sceneValues)
		{
			string[] pair = sceneValue.Split(new[] { '=' }, 2);
			FieldInfo field = rootType == null ? null : rootType.GetField(pair[0]);
			if (field == null || pair.Length < 2)
			{
				Console.Error.WriteLine("unknown scene value: " + sceneValue);
				return 2;
			}
			field.SetValue(rootObject.GetComponent(rootType), Convert.ChangeType(pair[1], field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
		}
		Console.WriteLine("player started: platform " + platform + ", screen " + Screen.width + "x" + Screen.height + ", data " + Application.persistentDataPath);

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
			{
				continue;
			}
			string[] parts = line.Split((char[])null, 2, StringSplitOptions.RemoveEmptyEntries);
			string command = parts[0];
			string rest = parts.Length > 1 ? parts[1] : string.Empty;
			if (command == "quit")
			{
				break;
			}
			bool go = Run(command, rest);
			PrintOpened();
			if (!go)
			{
				break;
			}
		}
		PlayerLoopHost.Shutdown();
		Console.WriteLine("quit");
		return 0;
	}

	private static int urlsShown;
	private static int pluginCallsSeen;

	// Prints each URL the game opened since the last command: through Application.OpenURL (links, mail) or the web view plugin.
	private static void PrintOpened()
	{
		for (; urlsShown < PlayerLoopHost.OpenedUrls.Count; urlsShown++)
		{
			Console.WriteLine("opened " + PlayerLoopHost.OpenedUrls[urlsShown]);
		}
		for (; pluginCallsSeen < Plugins.NativeHost.Calls.Count; pluginCallsSeen++)
		{
			Plugins.NativeHost.PluginCall call = Plugins.NativeHost.Calls[pluginCallsSeen];
			if (call.Plugin == "WebViewPlugin" && call.Call == "Open" && call.Args.Length > 0)
			{
				Console.WriteLine("opened " + call.Args[0] + " (web view)");
			}
		}
	}

	// Runs one command; false when the game asked to quit.
	private static bool Run(string command, string rest)
	{
		switch (command)
		{
			case "frames":
				if (!int.TryParse(rest, NumberStyles.Integer, CultureInfo.InvariantCulture, out int count) || count < 0)
				{
					Console.WriteLine("usage: frames N");
					return true;
				}
				for (int i = 0; i < count; i++)
				{
					PlayerLoopHost.RunFrame();
					// Frames run faster than real time: a frame waits a little for the game server's answers, as WWW waits for HTTP.
					J.ProtocolClient.WaitForAnswers(20);
					if (PlayerLoopHost.QuitRequested)
					{
						Console.WriteLine("ok frames: the game called Application.Quit at frame " + Time.frameCount);
						return false;
					}
				}
				Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "ok frames {0} (frame {1}, time {2:0.###})", count, Time.frameCount, Time.time));
				return true;
			case "screen":
				IList<PlayerLoopHost.GuiRecord> records = PlayerLoopHost.LastFrameGui;
				foreach (PlayerLoopHost.GuiRecord record in records)
				{
					Console.WriteLine(record);
				}
				Console.WriteLine("ok screen (" + records.Count + " items)");
				return true;
			case "tap":
			case "click":
				float[] point = Numbers(rest);
				if (point.Length != 2 || point.Any(float.IsNaN))
				{
					Console.WriteLine("usage: " + command + " X Y");
					return true;
				}
				if (command == "tap")
				{
					PlayerLoopHost.Tap(point[0], point[1]);
				}
				else
				{
					PlayerLoopHost.Click(point[0], point[1]);
				}
				Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "ok {0} {1} {2} (next frame)", command, point[0], point[1]));
				return true;
			case "drag":
				float[] line = Numbers(rest);
				if (line.Length != 4 || line.Any(float.IsNaN))
				{
					Console.WriteLine("usage: drag X1 Y1 X2 Y2");
					return true;
				}
				PlayerLoopHost.Drag(line[0], line[1], line[2], line[3]);
				Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "ok drag {0} {1} to {2} {3} (released next frame)", line[0], line[1], line[2], line[3]));
				return true;
			case "key":
				if (!Enum.TryParse(rest, true, out KeyCode key) || !Enum.IsDefined(typeof(KeyCode), key))
				{
					Console.WriteLine("unknown key: " + rest + " (one of " + string.Join(", ", Enum.GetNames(typeof(KeyCode))) + ")");
					return true;
				}
				PlayerLoopHost.Key(key);
				Console.WriteLine("ok key " + key + " (next frame)");
				return true;
			case "hold":
				// A key held down for N frames (then let go), as steering is done.
				string[] holdArgs = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				if (holdArgs.Length != 2 || !Enum.TryParse(holdArgs[0], true, out KeyCode heldKey) || !Enum.IsDefined(typeof(KeyCode), heldKey)
					|| !int.TryParse(holdArgs[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int holdFrames) || holdFrames < 1)
				{
					Console.WriteLine("usage: hold KEY N");
					return true;
				}
				PlayerLoopHost.Hold(heldKey);
				bool running = Run("frames", holdArgs[1]);
				PlayerLoopHost.Release(heldKey);
				Console.WriteLine("ok hold " + heldKey + " " + holdFrames);
				return running;
			case "tilt":
				// The device's tilt from now on (Input.acceleration, in g; lying flat is 0 0 -1).
				float[] g = Numbers(rest);
				if (g.Length != 3 || g.Any(float.IsNaN))
				{
					Console.WriteLine("usage: tilt X Y Z");
					return true;
				}
				PlayerLoopHost.Tilt(g[0], g[1], g[2]);
				Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "ok tilt {0} {1} {2}", g[0], g[1], g[2]));
				return true;
			case "plugins":
				// What the plugin hosts were asked so far (events, scheduled notifications, ...), optionally of one plugin.
				foreach (Plugins.NativeHost.PluginCall call in Plugins.NativeHost.Calls.ToArray())
				{
					if (rest.Length == 0 || call.Plugin == rest)
					{
						Console.WriteLine(call);
					}
				}
				Console.WriteLine("ok plugins");
				return true;
			case "push":
				// A push the push service delivers to the device (TITLE;TEXT).
				Console.WriteLine(Plugins.NativeHost.ReceivePush(rest) ? "ok push \"" + rest + "\"" : "no push plugin yet");
				return true;
			case "type":
				PlayerLoopHost.Type(rest);
				Console.WriteLine("ok type \"" + rest + "\" (next frame)");
				return true;
			default:
				Console.WriteLine("unknown command: " + command + " (frames N, screen, tap X Y, click X Y, drag X1 Y1 X2 Y2, key NAME, hold KEY N, tilt X Y Z, type TEXT, push TITLE;TEXT, plugins [NAME], quit)");
				return true;
		}
	}

	// The numbers of a command's arguments (NaN for one that is not a number).
	private static float[] Numbers(string rest)
	{
		return rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
			.Select(s => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : float.NaN)
			.ToArray();
	}

	// The folder holding Assets/ or Game.slnx, looking up from the current folder and then from the program's folder.
	private static string FindRepoRoot()
	{
		foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				if (Directory.Exists(Path.Combine(dir.FullName, "Assets")) || File.Exists(Path.Combine(dir.FullName, "Game.slnx")))
				{
					return dir.FullName;
				}
			}
		}
		return Directory.GetCurrentDirectory();
	}

	// The root component type by full or simple name in the game assembly (Assembly-CSharp).
	private static Type FindRootType(string name)
	{
		Assembly game;
		try
		{
			game = Assembly.Load("Assembly-CSharp");
		}
		catch (IOException)
		{
			return null;
		}
		Type[] types;
		try
		{
			types = game.GetTypes();
		}
		catch (ReflectionTypeLoadException e)
		{
			types = e.Types.Where(t => t != null).ToArray();
		}
		return types.FirstOrDefault(t => t.FullName == name && typeof(Component).IsAssignableFrom(t))
			?? types.FirstOrDefault(t => t.Name == name && typeof(Component).IsAssignableFrom(t));
	}
}
