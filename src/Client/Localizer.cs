using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Client
{
	/// <summary>
	/// The game's texts by key, read from the string table of the current language:
	/// Assets/Resources/Localization/&lt;language code&gt;.txt, one "Key=Text" a line ('#' starts a
	/// comment line, "\n" in a text is a line break). Keys missing there are taken from the English
	/// table. The variables (language, edition, platform, package) are set by the game; "language"
	/// picks the table, and "%name%" in a text is replaced by the variable of that name.
	/// </summary>
	public static class Localizer
	{
		private const string TablePath = "Localization/";

		private static readonly Dictionary<string, string> variables = new Dictionary<string, string>();

		private static Dictionary<string, string> texts;

		private static Dictionary<string, string> Texts
		{
			get
			{
				if (Localizer.texts == null)
				{
					Localizer.Reload();
				}
				return Localizer.texts;
			}
		}

		/// <summary>
		/// The language code: the "language" variable, or the device language, or English.
		/// </summary>
		public static string Language
		{
			get
			{
				string language;
				if (Localizer.variables.TryGetValue("language", out language) && !string.IsNullOrEmpty(language))
				{
					return language;
				}
				if (LocaleUtility.GetLanguageCodes().TryGetValue(Application.systemLanguage, out language))
				{
					return language;
				}
				return LocaleUtility.GetDefaultLanguage();
			}
		}

		/// <summary>
		/// Reads the string tables again (after the language changed or new assets arrived).
		/// </summary>
		public static void Reload()
		{
			Dictionary<string, string> table = new Dictionary<string, string>();
			Localizer.ReadTable(Localizer.Language, table);
			if (Localizer.Language != LocaleUtility.GetDefaultLanguage())
			{
				Localizer.ReadTable(LocaleUtility.GetDefaultLanguage(), table);
			}
			Localizer.texts = table;
		}

		private static void ReadTable(string language, Dictionary<string, string> table)
		{
			TextAsset asset = Resources.Load(TablePath + language) as TextAsset;
			// A table that came as a live asset ("Localization/<language>") is read first, so its texts win.
			byte[] live = LiveAssetManager.GetAssetBytes(TablePath + language);
			if (asset == null && live == null)
			{
				Logger.LogWarning(LogCat.GUI, "no string table for language '" + language + "'");
				return;
			}
			string text = (live != null ? System.Text.Encoding.UTF8.GetString(live) + "\n" : string.Empty) + (asset != null ? asset.text : string.Empty);
			using (StringReader reader = new StringReader(text))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					int separator = line.IndexOf('=');
					if (line.StartsWith("#") || separator <= 0)
					{
						continue;
					}
					string key = line.Substring(0, separator).Trim();
					if (!table.ContainsKey(key))
					{
						table[key] = line.Substring(separator + 1).Replace("\\n", "\n");
					}
				}
			}
		}

		public static void SetVariable(string name, string value)
		{
			Localizer.variables[name] = value;
		}

		public static void ClearVariables()
		{
			Localizer.variables.Clear();
		}

		private static string Expand(string text)
		{
			foreach (KeyValuePair<string, string> variable in Localizer.variables)
			{
				text = text.Replace("%" + variable.Key + "%", variable.Value);
			}
			return text;
		}

		/// <summary>
		/// The text for the key; the fallback when the table has no such key.
		/// </summary>
		public static string Get(string key, string fallback)
		{
			string text;
			if (key != null && Localizer.Texts.TryGetValue(key, out text))
			{
				return Localizer.Expand(text);
			}
			return fallback;
		}

		/// <summary>
		/// The text for the key; the key itself when the table has no such key.
		/// </summary>
		public static string Get(string key)
		{
			return Localizer.Get(key, key);
		}

		/// <summary>
		/// All keys matching the regular expression, with their texts, in table order.
		/// </summary>
		public static List<KeyValuePair<string, string>> FindByPattern(string pattern)
		{
			Regex regex = new Regex(pattern);
			return Localizer.Texts.Where(entry => regex.IsMatch(entry.Key))
				.Select(entry => new KeyValuePair<string, string>(entry.Key, Localizer.Expand(entry.Value)))
				.ToList();
		}

		// Other names the code uses for the members above.
		public static string C(string key) { return Localizer.Get(key); }
		public static string GetString(string key) { return Localizer.Get(key); }
		public static string GetText(string key) { return Localizer.Get(key); }
		public static string GetTranslationForKey(string key) { return Localizer.Get(key); }
		public static string GetUnityText(string key) { return Localizer.Get(key); }
		public static string Text(string key) { return Localizer.Get(key); }
		public static string Translate(string key) { return Localizer.Get(key); }
		public static string Translate(string key, string fallback) { return Localizer.Get(key, fallback); }
		public static string GetValue(string key, string fallback) { return Localizer.Get(key, fallback); }
		public static List<KeyValuePair<string, string>> GetValues(string pattern) { return Localizer.FindByPattern(pattern); }
	}

	public static class LocalizerExtensions
	{
		/// <summary>
		/// The text for this key ("StateMenuMain.NewsUrl".Localize()).
		/// </summary>
		public static string Localize(this string key)
		{
			return Localizer.Get(key);
		}

		public static string Tr(this string key)
		{
			return Localizer.Get(key);
		}

		/// <summary>The text for this key, or fallback when the key has none.</summary>
		public static string Tr(this string key, string fallback)
		{
			return Localizer.Get(key, fallback);
		}
	}
}
