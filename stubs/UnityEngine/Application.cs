// Stand-in for the Unity engine: Application (platform, paths, level loads, quit and URL requests).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public static class Application
	{
		internal static readonly List<string> openedUrls = new List<string>();
		internal static bool quitRequested;

		public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.WindowsPlayer;

		// The folder Unity ships beside the code: here the repo's Assets/ folder.
		public static string dataPath { get; internal set; } = "Assets";

		// Where saved data and PlayerPrefs live (the player's --data folder).
		public static string persistentDataPath { get; internal set; } = "data";

		public static string loadedLevelName { get; internal set; } = string.Empty;

		public static bool isEditor
		{
			get { return platform == RuntimePlatform.WindowsEditor; }
		}

		public static bool isWebPlayer
		{
			get { return platform == RuntimePlatform.WindowsWebPlayer; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		// The page the web player runs in (a file beside the data folder); empty on other platforms.
		public static string absoluteURL
		{
			get { return isWebPlayer ? new Uri(System.IO.Path.GetFullPath(System.IO.Path.Combine(dataPath, "index.html"))).AbsoluteUri : string.Empty; }
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				string language = (culture.IsNeutralCulture ? culture : culture.Parent).EnglishName;
				return Enum.TryParse(language, out SystemLanguage value) ? value : SystemLanguage.English;
			}
		}

		public static int targetFrameRate { get; set; } = -1;

		public static void Quit()
		{
			quitRequested = true;
		}

		public static void OpenURL(string url)
		{
			openedUrls.Add(url);
		}

		public static void LoadLevel(string name)
		{
			PlayerLoop.pendingLevel = name;
		}

		// An additive load keeps every object and adds the level's content.
		public static void LoadLevelAdditive(string name)
		{
			loadedLevelName = name;
			LevelFile.Build(name);
			SceneFiles.Load(name);
		}

		public static AsyncOperation LoadLevelAsync(string name)
		{
			PlayerLoop.pendingLevel = name;
			PlayerLoop.pendingLevelOperation = new AsyncOperation();
			return PlayerLoop.pendingLevelOperation;
		}

		public static AsyncOperation LoadLevelAdditiveAsync(string name)
		{
			LoadLevelAdditive(name);
			return new AsyncOperation { isDone = true };
		}
	}
}
