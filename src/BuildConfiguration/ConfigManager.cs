using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Client;
using UnityEngine;

namespace BuildConfiguration
{
	/// <summary>
	/// Holds the sections of each config store (such as AppConfigStore). A store is one XML file,
	/// path + ".xml", whose root element holds one element per section, named by the section's XML
	/// type; each section is read and written with XmlTools. A path starting with "Assets/" lies
	/// in Application.dataPath. A store not yet loaded is loaded from its default path on first
	/// use of a section.
	/// </summary>
	public class ConfigManager
	{
		private class Store
		{
			public string Path;
			public string RootName;
			public List<XmlSection> Sections = new List<XmlSection>();
			// Elements no section type could read; they are written back as they were.
			public List<XmlElement> Unread = new List<XmlElement>();
			// The sections as read, to tell whether a save changes anything.
			public string LoadedText;
		}

		private static readonly ConfigManager instance = new ConfigManager();

		private readonly Dictionary<Type, Store> stores = new Dictionary<Type, Store>();

		public static ConfigManager A()
		{
			return instance;
		}

		/// <summary>Whether the store has been loaded.</summary>
		public bool a<TStore>()
		{
			return stores.ContainsKey(typeof(TStore));
		}

		/// <summary>Loads the store from path + ".xml"; a missing file gives an empty store.</summary>
		public void a<TStore>(string path, string rootName, string schemaLocation, bool verbatim)
		{
			Store store = new Store { Path = path, RootName = rootName };
			string file = FileName(path);
			if (File.Exists(file))
			{
				XmlDocument document = new XmlDocument();
				document.XmlResolver = null;
				document.Load(file);
				foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
				{
					XmlDocument sectionDocument = new XmlDocument();
					sectionDocument.AppendChild(sectionDocument.ImportNode(element, true));
					Type named = NamedSectionType(element.LocalName);
					XmlSection section = (named != null
						? new System.Xml.Serialization.XmlSerializer(named).Deserialize(new XmlNodeReader(sectionDocument))
						: XmlTools.LoadXml(sectionDocument, null, verbatim, file)) as XmlSection;
					if (section != null)
					{
						store.Sections.Add(section);
					}
					else
					{
						store.Unread.Add(element);
					}
				}
			}
			else if (verbatim)
			{
				Logger.Error("config file " + file + " not found", null);
			}
			store.LoadedText = SectionsText(store);
			stores[typeof(TStore)] = store;
		}

		/// <summary>
		/// Writes the store's sections to path + ".xml" under the root element rootName (the store's
		/// type name when null), unless nothing changed since they were read from there. With
		/// backup, the old file is first copied to ".bak"; with reload, the store is read back.
		/// </summary>
		public void A<TStore>(string path, string rootName, string schemaLocation, bool reload, bool backup = true)
		{
			Store store = GetStore(typeof(TStore));
			string file = FileName(path);
			if (schemaLocation != null)
			{
				store.Sections.ForEach(section => section.IgnoreThisSchemaLocation = schemaLocation);
			}
			if (!File.Exists(file) || path != store.Path || SectionsText(store) != store.LoadedText)
			{
				XmlDocument document = new XmlDocument();
				document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
				XmlElement root = document.CreateElement(rootName ?? typeof(TStore).Name);
				document.AppendChild(root);
				foreach (XmlSection section in store.Sections)
				{
					XmlDocument sectionDocument = new XmlDocument();
					sectionDocument.LoadXml(XmlTools.SaveXml(section));
					root.AppendChild(document.ImportNode(sectionDocument.DocumentElement, true));
				}
				foreach (XmlElement element in store.Unread)
				{
					root.AppendChild(document.ImportNode(element, true));
				}
				if (backup && File.Exists(file))
				{
					File.Copy(file, file + ".bak", true);
				}
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(file)));
				using (XmlWriter writer = XmlWriter.Create(file, new XmlWriterSettings { Indent = true, IndentChars = "  ", NewLineChars = "\r\n", Encoding = new UTF8Encoding(false) }))
				{
					document.Save(writer);
				}
				store.Path = path;
				store.LoadedText = SectionsText(store);
			}
			if (reload)
			{
				a<TStore>(path, rootName, null, true);
			}
		}

		/// <summary>The store's first section that is a T, or null.</summary>
		public T A<T>(Type storeType) where T : XmlSection
		{
			return GetStore(storeType).Sections.OfType<T>().FirstOrDefault();
		}

		public bool a<T>(Type storeType) where T : XmlSection
		{
			return A<T>(storeType) != null;
		}

		/// <summary>Puts the section in place of the store's section of its type and writes the store.</summary>
		public void A<TStore>(XmlSection section)
		{
			Store store = GetStore(typeof(TStore));
			int index = store.Sections.FindIndex(s => s.GetType() == section.GetType());
			if (index >= 0)
			{
				store.Sections[index] = section;
			}
			else
			{
				store.Sections.Add(section);
			}
			A<TStore>(store.Path, store.RootName, null, false);
		}

		private Store GetStore(Type storeType)
		{
			if (!stores.ContainsKey(storeType) && storeType == typeof(AppConfigStore))
			{
				a<AppConfigStore>(AppConfigStore.AppConfigPath, "AppConfig", null, true);
			}
			Store store;
			if (!stores.TryGetValue(storeType, out store))
			{
				store = new Store { Path = storeType.Name };
				stores[storeType] = store;
			}
			return store;
		}

		/// <summary>
		/// A section type whose class name lacks the "Xml" prefix XmlTools looks types up by
		/// (XpTable, element "Xp"): found by its XmlType name; null for all others.
		/// </summary>
		private static Type NamedSectionType(string elementName)
		{
			return typeof(XmlSection).Assembly.GetTypes().FirstOrDefault(t => typeof(XmlSection).IsAssignableFrom(t) && !t.Name.StartsWith("Xml")
				&& t.GetCustomAttributes(typeof(System.Xml.Serialization.XmlTypeAttribute), false).OfType<System.Xml.Serialization.XmlTypeAttribute>().Any(a => a.TypeName == elementName));
		}

		private static string SectionsText(Store store)
		{
			return string.Concat(store.Sections.Select(section => XmlTools.SaveXml(section)).ToArray());
		}

		private static string FileName(string path)
		{
			if (path.StartsWith("Assets/"))
			{
				path = System.IO.Path.Combine(Application.dataPath, path.Substring("Assets/".Length));
			}
			return path + ".xml";
		}
	}
}
