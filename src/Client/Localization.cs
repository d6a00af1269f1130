/*
 * Holds three loading and text helpers. LoadErrorReport turns lists of failed items into a
 * readable message. LocaleUtility maps Unity system languages to two-letter codes and maps those
 * codes to culture names, from which it builds a CultureInfo. SkinFile loads a text asset of
 * key=value lines through AssetBundleManager and answers lookups by key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Client
{
	public class LoadErrorReport
	{
		public string[] FailedBundles;

		public string[] FailedScenes;

		public string[] FailedAssets;

		public string[] FailedFiles;

		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("Loading failed\n");
			// A null or empty list adds no section; when nothing failed the text is just the
			// "Loading failed" header.
			if (this.FailedBundles != null && this.FailedBundles.Length > 0)
			{
				stringBuilder.Append("--Failed bundles--\n");
				string[] array = this.FailedBundles;
				for (int i = 0; i < array.Length; i++)
				{
					string value = array[i];
					// Adding a char to a string appends the newline character, so each name goes
					// on its own line.
					stringBuilder.Append(value + '\n');
				}
			}
			if (this.FailedScenes != null && this.FailedScenes.Length > 0)
			{
				stringBuilder.Append("--Failed scenes--\n");
				string[] array = this.FailedScenes;
				for (int i = 0; i < array.Length; i++)
				{
					string value = array[i];
					stringBuilder.Append(value + '\n');
				}
			}
			return stringBuilder.ToString();
		}
	}
	public class LocaleUtility
	{
		public class LocaleDefaults
		{
		}

		private static Dictionary<string, string> cultureNames;

		private static Dictionary<SystemLanguage, string> languageCodes;

		static LocaleUtility()
		{
			// Every code in this table is also a key in cultureNames, so a code taken from here
			// always resolves in CreateCulture.
			LocaleUtility.languageCodes = new Dictionary<SystemLanguage, string>
			{
				{
					SystemLanguage.English,
					"en"
				},
				{
					SystemLanguage.German,
					"de"
				},
				{
					SystemLanguage.French,
					"fr"
				},
				{
					SystemLanguage.Italian,
					"it"
				},
				{
					SystemLanguage.Czech,
					"cs"
				},
				{
					SystemLanguage.Hugarian,
					"hu"
				},
				{
					SystemLanguage.Norwegian,
					"no"
				},
				{
					SystemLanguage.Polish,
					"pl"
				},
				{
					SystemLanguage.Romanian,
					"ro"
				},
				{
					SystemLanguage.Slovenian,
					"sl"
				},
				{
					SystemLanguage.Slovak,
					"sk"
				},
				{
					SystemLanguage.Spanish,
					"es"
				},
				{
					SystemLanguage.Swedish,
					"sv"
				},
				{
					SystemLanguage.Russian,
					"ru"
				},
				{
					SystemLanguage.SerboCroatian,
					"hr"
				}
			};
			// Culture names include a region, for example "en" becomes "en-GB" and "no" becomes
			// "nb-NO".
			LocaleUtility.cultureNames = new Dictionary<string, string>
			{
				{
					"en",
					"en-GB"
				},
				{
					"de",
					"de-DE"
				},
				{
					"fr",
					"fr-FR"
				},
				{
					"it",
					"it-IT"
				},
				{
					"cs",
					"cs-CZ"
				},
				{
					"hu",
					"hu-HU"
				},
				{
					"no",
					"nb-NO"
				},
				{
					"pl",
					"pl-PL"
				},
				{
					"ro",
					"ro-RO"
				},
				{
					"sl",
					"sl-SI"
				},
				{
					"sk",
					"sk-SK"
				},
				{
					"es",
					"es-ES"
				},
				{
					"sv",
					"sv-SE"
				},
				{
					"ru",
					"ru-RU"
				},
				{
					"hr",
					"hr-HR"
				}
			};
		}

		/// <summary>
		/// Order of preference is an explicit cultureName, then the culture for languageCode, then
		/// the culture for GetDefaultLanguage ("en-GB"). A null languageCode makes
		/// Dictionary.TryGetValue throw ArgumentNullException, and an unknown culture name makes
		/// the CultureInfo constructor throw.
		/// </summary>
		public static CultureInfo CreateCulture(string cultureName, string languageCode)
		{
			if (!string.IsNullOrEmpty(cultureName))
			{
				return new CultureInfo(cultureName);
			}
			string name = string.Empty;
			if (LocaleUtility.cultureNames.TryGetValue(languageCode, out name))
			{
				return new CultureInfo(name);
			}
			return new CultureInfo(LocaleUtility.cultureNames[LocaleUtility.GetDefaultLanguage()]);
		}

		public static string GetDefaultLanguage()
		{
			// This code must remain a key of cultureNames, or the last fallback in CreateCulture
			// throws KeyNotFoundException.
			return "en";
		}

		public static Dictionary<SystemLanguage, string> GetLanguageCodes()
		{
			// The shared static dictionary itself is returned, so any change a caller makes
			// affects every later lookup.
			return LocaleUtility.languageCodes;
		}
	}
	public class SkinFile
	{
		private string path;

		private Dictionary<string, string> entries = new Dictionary<string, string>();

		private SkinFile()
		{
		}

		/// <summary>
		/// For example, name "menu" loads "Strings/gamebase/menu.txt"; null is returned and an
		/// error logged when no TextAsset is found.
		/// </summary>
		public static SkinFile Load(string name)
		{
			SkinFile skinFile = new SkinFile
			{
				path = "Strings/gamebase/" + name + ".txt"
			};
			TextAsset textAsset = AssetBundleManager.LoadAssetWithDependencies(null, skinFile.path, true) as TextAsset;
			if (textAsset == null)
			{
				Logger.Error("failed to load skinfile '" + skinFile.path + "'", null);
				return null;
			}
			skinFile.Parse(textAsset.text);
			return skinFile;
		}

		/// <summary>
		/// Unknown keys give null instead of an exception, so callers must check the result.
		/// </summary>
		public string Get(string key)
		{
			string value;
			if (!this.entries.TryGetValue(key, out value))
			{
				return null;
			}
			return value;
		}

		private void Parse(string text)
		{
			using (StringReader stringReader = new StringReader(text))
			{
				string line;
				while ((line = stringReader.ReadLine()) != null)
				{
					this.ParseLine(line);
				}
			}
		}

		private void ParseLine(string line)
		{
			// Splits at the first '=', so "a=b=c" gives key "a" and value "b=c"; lines without
			// '=', blank lines included, are logged and skipped.
			int num = line.IndexOf('=');
			if (num < 0)
			{
				Logger.Error("SkinFile '" + this.path + "', failed to parse line '" + line + "'", null);
				return;
			}
			string key = line.Substring(0, num);
			string value = line.Substring(num + 1);
			// The first definition of a key wins and later ones are logged and ignored; keys and
			// values are not trimmed, so "a =b" has key "a ".
			if (this.entries.ContainsKey(key))
			{
				Logger.Error("SkinFile '" + this.path + "', key '" + key + "' defined twice", null);
				return;
			}
			this.entries[key] = value;
		}
	}
}
