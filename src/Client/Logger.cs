using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BuildConfiguration;
using RuntimeFlags;
using UnityEngine;

namespace Client
{
	/// <summary>
	/// The game's service hub: the log (under all the names the code calls it by), the build
	/// target and platform, command-line parameters, feature flags, local settings, paths, timers
	/// and hashing helpers.
	/// </summary>
	public static class Logger
	{
		private enum Level
		{
			Debug,
			Info,
			Warning,
			Error
		}

		/// <summary>
		/// The device the game runs on, as the server requests send it.
		/// </summary>
		public sealed class Device
		{
			private readonly DeviceInfo info = new DeviceInfo();

			public string GetHash()
			{
				return this.info.GetId();
			}

			public string GetDetails()
			{
				return this.info.GetInfo();
			}

			public string a()
			{
				return this.GetDetails();
			}
		}

		/// <summary>
		/// The store that licenses this build.
		/// </summary>
		public sealed class LicenseStore
		{
			private readonly string name;

			public LicenseStore(string name)
			{
				this.name = name;
			}

			public string GetName()
			{
				return this.name;
			}
		}

		private const string InstallationIdKey = "installationid";

		private static readonly XmlLocalSettingsDialogApp defaultSettings = new XmlLocalSettingsDialogApp();

		private static bool readingSettings;

		/// <summary>
		/// The local settings a run keeps in its data folder (ApplicationSettings.xml, the
		/// ApplicationSettings element): when present they stand for the shipped ones.
		/// </summary>
		private static XmlLocalSettingsApp localSettings;
		private static bool localSettingsRead;

		private static Device device;

		// ---------------------------------------------------------------- log

		/// <summary>Each message given to the log, at Info and above whatever its channel (the debug console shows them).</summary>
		public static event Action<string> Written;

		private static void Write(Level level, LogCat? category, object message, object context)
		{
			string text = (category.HasValue ? "[" + category.Value + "] " : string.Empty) + message;
			UnityEngine.Object unityContext = context as UnityEngine.Object;
			if (unityContext != null)
			{
				text = text + " (" + unityContext.name + ")";
			}
			bool channelOff = category.HasValue && !Logger.IsCategoryEnabled(category.Value);
			if (level >= Level.Info || !channelOff)
			{
				Logger.Written?.Invoke(text);
			}
			if (level <= Level.Info && channelOff)
			{
				return;
			}
			switch (level)
			{
				case Level.Warning:
					UnityEngine.Debug.LogWarning(text);
					break;
				case Level.Error:
					UnityEngine.Debug.LogError(text);
					break;
				default:
					UnityEngine.Debug.Log(text);
					break;
			}
			LogFile.Write(level + ": " + text);
		}

		private static void WriteException(string message, Exception exception, object context)
		{
			Logger.Write(Level.Error, null, message + ": " + exception, context);
		}

		/// <summary>
		/// A log channel is on when the local settings switch it on.
		/// </summary>
		public static bool IsCategoryEnabled(LogCat category)
		{
			bool[] categories = Logger.GetSettings().GsLogCategories;
			int index = Array.IndexOf(Enum.GetValues(typeof(LogCat)), category);
			return categories != null && index < categories.Length && categories[index];
		}

		public static bool A(LogCat category)
		{
			return Logger.IsCategoryEnabled(category);
		}

		public static void Log(string message)
		{
			Logger.Write(Level.Info, null, message, null);
		}

		public static void Log(string message, object context)
		{
			Logger.Write(Level.Info, null, message, context);
		}

		public static void Log(LogCat category, string message)
		{
			Logger.Write(Level.Info, category, message, null);
		}

		public static void Log(LogCat category, string message, object context)
		{
			Logger.Write(Level.Info, category, message, context);
		}

		public static void Info(LogCat category, string message)
		{
			Logger.Write(Level.Info, category, message, null);
		}

		public static void Info(LogCat category, string message, object context)
		{
			Logger.Write(Level.Info, category, message, context);
		}

		public static void Debug(string message)
		{
			Logger.Write(Level.Debug, LogCat.DEFAULT, message, null);
		}

		public static void Debug(LogCat category, string message)
		{
			Logger.Write(Level.Debug, category, message, null);
		}

		public static void Warning(string message, object context)
		{
			Logger.Write(Level.Warning, null, message, context);
		}

		public static void Warning(LogCat category, string message)
		{
			Logger.Write(Level.Warning, category, message, null);
		}

		public static void Warning(LogCat category, string message, object context)
		{
			Logger.Write(Level.Warning, category, message, context);
		}

		public static void LogWarning()
		{
			Logger.Write(Level.Warning, null, "unexpected state at " + Environment.StackTrace, null);
		}

		public static void LogWarning(string message)
		{
			Logger.Write(Level.Warning, null, message, null);
		}

		public static void LogWarning(string message, object context)
		{
			Logger.Write(Level.Warning, null, message, context);
		}

		public static void LogWarning(LogCat category, string message)
		{
			Logger.Write(Level.Warning, category, message, null);
		}

		public static void LogWarning(LogCat category, string message, object context)
		{
			Logger.Write(Level.Warning, category, message, context);
		}

		public static void Error(string message)
		{
			Logger.Write(Level.Error, null, message, null);
		}

		public static void Error(string message, object context)
		{
			Logger.Write(Level.Error, null, message, context);
		}

		public static void Error(string message, Exception exception, object context)
		{
			Logger.WriteException(message, exception, context);
		}

		public static void Error(LogCat category, string message)
		{
			Logger.Write(Level.Error, category, message, null);
		}

		public static void Error(LogCat category, string message, object context)
		{
			Logger.Write(Level.Error, category, message, context);
		}

		public static void LogException(string message, Exception exception)
		{
			Logger.WriteException(message, exception, null);
		}

		public static void LogException(string message, Exception exception, object context)
		{
			Logger.WriteException(message, exception, context);
		}

		/// <summary>
		/// A failed assertion is logged as an error with the stack; the game goes on.
		/// </summary>
		public static void Assert(bool condition)
		{
			Logger.Assert(condition, "assertion failed");
		}

		public static void Assert(bool condition, string message)
		{
			if (!condition)
			{
				Logger.Write(Level.Error, null, message + "\n" + Environment.StackTrace, null);
			}
		}

		public static void Assert(string message)
		{
			Logger.Assert(false, message);
		}

		/// <summary>
		/// Logs that code was reached that should not be (an unhandled case).
		/// </summary>
		public static void ReportUnexpected()
		{
			Logger.Write(Level.Error, null, "unexpected case at " + Environment.StackTrace, null);
		}

		// Other names the code uses for the calls above.
		public static void LogError(string message) { Logger.Error(message); }
		public static void LogError(string message, object context) { Logger.Error(message, context); }
		public static void LogError(LogCat category, string message) { Logger.Error(category, message); }
		public static void LogError(LogCat category, string message, object context) { Logger.Error(category, message, context); }
		public static void LogInfo(string message) { Logger.Log(message); }
		public static void LogDebug(LogCat category, string message) { Logger.Debug(category, message); }
		public static void LogVerbose(LogCat category, string message) { Logger.Debug(category, message); }
		public static void DebugLog(string message) { Logger.Debug(message); }
		public static void DebugLog(LogCat category, string message) { Logger.Debug(category, message); }
		public static void Add(LogCat category, string message) { Logger.Log(category, message); }
		public static void LogAssert(string message, object context) { Logger.Error(message, context); }
		public static void UnityDebugLog(string message, object context) { Logger.Log(message, context); }
		public static void UnityDebugLogWarning(string message, object context) { Logger.LogWarning(message, context); }
		public static void UnityDebugLogError(string message, object context) { Logger.Error(message, context); }
		public static void A(string message) { Logger.Error(message); }
		public static void A(object message) { Logger.Log(Convert.ToString(message)); }
		public static void A(LogCat category, string message) { Logger.Log(category, message); }
		public static void A(LogCat category, string message, Exception exception, object context) { Logger.Write(Level.Error, category, message + ": " + exception, context); }
		public static void B(string message, object context) { Logger.Debug(message + Logger.ContextSuffix(context)); }
		public static void B(LogCat category, string message, object context) { Logger.Debug(category, message + Logger.ContextSuffix(context)); }
		public static void a(string message) { Logger.Error(message); }
		public static void a(LogCat category, string message) { Logger.Error(category, message); }
		public static void a(LogCat category, string message, object context) { Logger.Error(category, message, context); }
		public static void b(string message, object context) { Logger.LogWarning(message, context); }
		public static void G(string message) { Logger.Log(message); }

		private static string ContextSuffix(object context)
		{
			UnityEngine.Object unityContext = context as UnityEngine.Object;
			return unityContext != null ? " (" + unityContext.name + ")" : string.Empty;
		}

		// ---------------------------------------------------------------- build target and platform

		/// <summary>
		/// The build target of the running player, from the platform it runs on. A player started
		/// on its own is never the Dev build.
		/// </summary>
		public static MagicBuildTarget GetBuildTarget()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return MagicBuildTarget.Android;
				case RuntimePlatform.IPhonePlayer:
					return MagicBuildTarget.iPhone;
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
					return MagicBuildTarget.StandaloneWindows;
				case RuntimePlatform.OSXPlayer:
					return MagicBuildTarget.StandaloneOSXIntel;
				case RuntimePlatform.LinuxPlayer:
					return MagicBuildTarget.StandaloneLinux;
				case RuntimePlatform.WindowsWebPlayer:
					return MagicBuildTarget.WebPlayerStreamed;
				default:
					return MagicBuildTarget.UNKNOWN;
			}
		}

		public static MagicPlatform GetPlatform()
		{
			switch (Logger.GetBuildTarget())
			{
				case MagicBuildTarget.Android:
				case MagicBuildTarget.iPhone:
					return MagicPlatform.MOBILE;
				case MagicBuildTarget.WebPlayerStreamed:
					return MagicPlatform.WEBPLAYER;
				default:
					return MagicPlatform.STANDALONE;
			}
		}

		public static bool IsEditor
		{
			get { return Application.isEditor; }
		}

		/// <summary>
		/// No build target here is a Windows Store (Metro) app.
		/// </summary>
		public static bool IsMetro()
		{
			return false;
		}

		/// <summary>
		/// Debug builds are the developer (Dev) builds.
		/// </summary>
		public static bool IsDebug()
		{
			return Logger.GetBuildTarget() == MagicBuildTarget.Dev;
		}

		public static bool AllowFastForward
		{
			get { return Logger.IsEditor || Logger.IsEnabled(FeatureToggles.DebugTools); }
		}

		/// <summary>
		/// The player runs without graphics for batch jobs (-batchmode), such as race validation.
		/// </summary>
		public static bool G()
		{
			return Logger.HasArgument("-batchmode");
		}

		/// <summary>
		/// The launcher named the edition to start (-edition), so it was chosen outside the game.
		/// </summary>
		public static bool IsNewlySelectedEdition
		{
			get { return !string.IsNullOrEmpty(Logger.Param("-edition")); }
		}

		public static LicenseStore GetLicenseStore()
		{
			switch (Logger.GetBuildTarget())
			{
				case MagicBuildTarget.Android:
					return new LicenseStore("Google Play");
				case MagicBuildTarget.iPhone:
					return new LicenseStore("App Store");
				default:
					return new LicenseStore("Standalone");
			}
		}

		public static void Quit()
		{
			Application.Quit();
		}

		// Other names the code uses for the members above.
		public static MagicBuildTarget C() { return Logger.GetBuildTarget(); }
		public static MagicBuildTarget CurrentBuildTarget { get { return Logger.GetBuildTarget(); } }
		public static MagicPlatform GetPlatformType() { return Logger.GetPlatform(); }
		public static MagicPlatform Platform { get { return Logger.GetPlatform(); } }
		public static MagicPlatform CurrentPlatform { get { return Logger.GetPlatform(); } }
		public static bool IsMobilePlatform { get { return Logger.GetPlatform() == MagicPlatform.MOBILE; } }
		public static bool agB { get { return Logger.IsDebug(); } }
		public static bool agC { get { return Logger.IsDebug(); } }
		public static void QuitApp() { Logger.Quit(); }
		public static void m() { Logger.Quit(); }

		// ---------------------------------------------------------------- command line

		private static string[] CommandLine()
		{
			return Environment.GetCommandLineArgs();
		}

		public static bool HasArgument(string name)
		{
			return Logger.CommandLine().Any(arg => string.Equals(arg, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The value of a command-line parameter, given as "name value" or "name=value", e.g.
		/// Param("-edition"); null when it is not given.
		/// </summary>
		public static string Param(string name)
		{
			string[] args = Logger.CommandLine();
			for (int index = 0; index < args.Length; index++)
			{
				string arg = args[index];
				if (string.Equals(arg, name, StringComparison.OrdinalIgnoreCase))
				{
					return index + 1 < args.Length ? args[index + 1] : string.Empty;
				}
				if (arg.StartsWith(name + "=", StringComparison.OrdinalIgnoreCase))
				{
					return arg.Substring(name.Length + 1);
				}
			}
			return null;
		}

		/// <summary>
		/// A named parameter without its dash, e.g. GetCommandLineArgument("trackname") reads
		/// "-trackname NAME".
		/// </summary>
		public static string GetCommandLineArgument(string name)
		{
			return Logger.Param("-" + name);
		}

		public static string E(string name) { return Logger.GetCommandLineArgument(name); }

		/// <summary>
		/// The launch key is hidden in the code and is not decoded here, so no key matches it.
		/// </summary>
		public static string DecodeKey(byte[] key)
		{
			return null;
		}

		// ---------------------------------------------------------------- settings and flags

		/// <summary>
		/// The local settings section of the app config; defaults (all flags and log channels
		/// off) until the config is loaded or when it has no such section.
		/// </summary>
		public static XmlLocalSettingsDialogApp GetArguments()
		{
			if (Logger.readingSettings)
			{
				return Logger.defaultSettings;
			}
			Logger.readingSettings = true;
			try
			{
				if (AppConfigStore.IsLoaded() && AppConfigStore.HasSection<XmlLocalSettingsDialogApp>())
				{
					XmlLocalSettingsDialogApp section = AppConfigStore.GetSection<XmlLocalSettingsDialogApp>();
					if (section != null)
					{
						return section;
					}
				}
				return Logger.defaultSettings;
			}
			finally
			{
				Logger.readingSettings = false;
			}
		}

		public static XmlLocalSettingsApp GetSettings()
		{
			if (!Logger.localSettingsRead)
			{
				Logger.localSettingsRead = true;
				string file = Path.Combine(Application.persistentDataPath, "ApplicationSettings.xml");
				if (File.Exists(file))
				{
					Logger.localSettings = XmlTools.LoadXmlFromString(File.ReadAllText(file), typeof(XmlLocalSettingsApp), true) as XmlLocalSettingsApp;
				}
			}
			if (Logger.localSettings != null)
			{
				return Logger.localSettings;
			}
			XmlLocalSettingsDialogApp arguments = Logger.GetArguments();
			if (arguments.Settings == null)
			{
				arguments.Settings = new XmlLocalSettingsApp();
			}
			return arguments.Settings;
		}

		public static MagicUpdateServer GetUpdateServer()
		{
			return (MagicUpdateServer)Logger.GetSettings().GsUpdateServer;
		}

		/// <summary>
		/// Bundles whose loading is forced to end as cancelled (the load error simulation setting,
		/// a comma-separated list); null when none.
		/// </summary>
		public static string[] ForcedFinishedBundles
		{
			get
			{
				string bundles = Logger.GetArguments().GsSimulateInvalidBundles;
				if (string.IsNullOrEmpty(bundles))
				{
					return null;
				}
				return bundles.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(name => name.Trim()).ToArray();
			}
		}

		/// <summary>
		/// A feature flag is on only when the local settings switch it on.
		/// </summary>
		public static bool IsEnabled(FeatureToggles flag)
		{
			bool[] flags = Logger.GetSettings().GsRuntimeFlags;
			int index = Array.IndexOf(Enum.GetValues(typeof(FeatureToggles)), flag);
			return flags != null && index < flags.Length && flags[index];
		}

		/// <summary>
		/// A developer flag counts only while DevMode is on as well.
		/// </summary>
		public static bool DevMode(FeatureToggles flag)
		{
			return Logger.IsEnabled(FeatureToggles.DevMode) && Logger.IsEnabled(flag);
		}

		// Other names the code uses for the members above.
		public static XmlLocalSettingsDialogApp GetApplicationArgs() { return Logger.GetArguments(); }
		public static XmlLocalSettingsDialogApp h() { return Logger.GetArguments(); }
		public static XmlLocalSettingsApp GetFileSystemConfig() { return Logger.GetSettings(); }
		public static XmlLocalSettingsApp GetXmlGameSettings() { return Logger.GetSettings(); }
		public static bool HasFlag(FeatureToggles flag) { return Logger.IsEnabled(flag); }
		public static bool IsFeatureEnabled(FeatureToggles flag) { return Logger.IsEnabled(flag); }
		public static bool ToBool(FeatureToggles flag) { return Logger.IsEnabled(flag); }
		public static bool IsDisabled(FeatureToggles flag) { return !Logger.IsEnabled(flag); }

		// ---------------------------------------------------------------- time

		/// <summary>
		/// Seconds since the start, running while the game is paused.
		/// </summary>
		public static float GetTime()
		{
			return Time.realtimeSinceStartup;
		}

		public static double GetRealtime()
		{
			return Time.realtimeSinceStartup;
		}

		// Other names the code uses for GetTime.
		public static float J() { return Logger.GetTime(); }
		public static float GetTimestamp() { return Logger.GetTime(); }
		public static float Now { get { return Logger.GetTime(); } }

		// ---------------------------------------------------------------- parsing

		/// <summary>
		/// Parses an integer in the given base (2, 8, 10 or 16); the fallback when the text is
		/// empty or not a number.
		/// </summary>
		public static int ParseInt(string text, int fallback, int radix)
		{
			if (string.IsNullOrEmpty(text))
			{
				return fallback;
			}
			try
			{
				return Convert.ToInt32(text.Trim(), radix);
			}
			catch (FormatException)
			{
				return fallback;
			}
			catch (OverflowException)
			{
				return fallback;
			}
		}

		public static float ParseFloat(string text, float fallback)
		{
			float value;
			return float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		/// <summary>
		/// Parses an enum name (case-insensitive) into value; false and value unchanged when the
		/// text names no member.
		/// </summary>
		public static bool TryParseEnum<T>(string text, ref T value) where T : struct
		{
			T parsed;
			if (string.IsNullOrEmpty(text) || !Enum.TryParse<T>(text, true, out parsed) || !Enum.IsDefined(typeof(T), parsed))
			{
				return false;
			}
			value = parsed;
			return true;
		}

		// Other names the code uses for the members above.
		public static int A(string text, int fallback, int radix) { return Logger.ParseInt(text, fallback, radix); }
		public static int ToIntClamped(string text, int fallback, int radix) { return Logger.ParseInt(text, fallback, radix); }
		public static float A(string text, float fallback) { return Logger.ParseFloat(text, fallback); }

		// ---------------------------------------------------------------- files and paths

		/// <summary>
		/// The folder shipped beside the game (Assets/).
		/// </summary>
		public static string GetDataPath()
		{
			return Application.dataPath;
		}

		public static string GetWriteablePath()
		{
			return Application.persistentDataPath;
		}

		public static bool FileExists(string path)
		{
			return File.Exists(path);
		}

		public static void CopyFile(string source, string target, bool overwrite)
		{
			File.Copy(source, target, overwrite);
		}

		/// <summary>
		/// The whole text of a file, or null when it cannot be read.
		/// </summary>
		public static string ReadText(string path)
		{
			try
			{
				return File.ReadAllText(path);
			}
			catch (IOException)
			{
				return null;
			}
			catch (UnauthorizedAccessException)
			{
				return null;
			}
		}

		public static byte[] ReadBytes(FileInfo file)
		{
			return File.ReadAllBytes(file.FullName);
		}

		/// <summary>
		/// The files under a project folder such as "Assets/Textures", as project paths with
		/// forward slashes; only the folder itself when noSubdirectories is set.
		/// </summary>
		public static IEnumerable<string> GetAssetPaths(string directory, bool noSubdirectories)
		{
			string projectRoot = Path.GetDirectoryName(Path.GetFullPath(Application.dataPath));
			string folder = Path.Combine(projectRoot, directory);
			if (!Directory.Exists(folder))
			{
				return new string[0];
			}
			SearchOption option = noSubdirectories ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories;
			return Directory.GetFiles(folder, "*", option)
				.Select(file => Path.GetRelativePath(projectRoot, file).Replace('\\', '/'))
				.OrderBy(file => file, StringComparer.Ordinal)
				.ToList();
		}

		/// <summary>
		/// The hierarchy path of a transform, e.g. "Skier/Body/Head".
		/// </summary>
		public static string GetPath(Transform transform)
		{
			string path = transform.name;
			for (Transform parent = transform.parent; parent != null; parent = parent.parent)
			{
				path = parent.name + "/" + path;
			}
			return path;
		}

		/// <summary>
		/// Switches the audio listener on the named scene object on or off and returns it; null
		/// when no such object is in the scene.
		/// </summary>
		public static AudioListener EnableAudioListener(string objectName, bool enable)
		{
			GameObject gameObject = GameObject.Find(objectName);
			if (gameObject == null)
			{
				return null;
			}
			AudioListener listener = gameObject.GetComponent<AudioListener>();
			if (listener == null && enable)
			{
				listener = gameObject.AddComponent<AudioListener>();
			}
			if (listener != null)
			{
				listener.enabled = enable;
			}
			return listener;
		}

		// Other names the code uses for the members above.
		public static string g(string path) { return Logger.ReadText(path); }
		public static byte[] A(FileInfo file) { return Logger.ReadBytes(file); }
		public static AudioListener A(string objectName, bool enable) { return Logger.EnableAudioListener(objectName, enable); }

		// ---------------------------------------------------------------- device and hashing

		public static Device GetDevice()
		{
			if (Logger.device == null)
			{
				Logger.device = new Device();
			}
			return Logger.device;
		}

		/// <summary>
		/// A random id made on the first start and kept in the player preferences.
		/// </summary>
		public static string GetInstallationId()
		{
			string id = PlayerPrefs.GetString(InstallationIdKey, string.Empty);
			if (string.IsNullOrEmpty(id))
			{
				id = Guid.NewGuid().ToString("N");
				PlayerPrefs.SetString(InstallationIdKey, id);
				PlayerPrefs.Save();
			}
			return id;
		}

		/// <summary>
		/// Lower-case hex MD5 of the UTF-8 text, the form the server stores passwords in.
		/// </summary>
		public static string GetMd5Hash(string text)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
				return TextEncoder.ToText(hash);
			}
		}

		public static string EncodePassword(string password)
		{
			return Logger.GetMd5Hash(password);
		}

		/// <summary>
		/// Base64 of the text enciphered with the ski-settings cipher (the key SkiSettings
		/// deciphers it with).
		/// </summary>
		public static string Encrypt(string text)
		{
			ByteCipher cipher = new ByteCipher(new byte[24]);
			return Convert.ToBase64String(cipher.Encrypt(Encoding.UTF8.GetBytes(text), 0));
		}

		/// <summary>
		/// A copy of a protobuf object, so changes to it leave the original alone.
		/// </summary>
		public static T Clone<T>(object value)
		{
			return (T)ProtoBuf.Meta.RuntimeTypeModel.Default.DeepClone(value);
		}

		// Other names the code uses for the members above.
		public static string B(string password) { return Logger.EncodePassword(password); }
	}
}
