// Stand-in for the Unity engine: assets read from the repo's Assets/ folder (Resources, TextAsset, AssetBundle).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static string ResourcesRoot
		{
			get { return Path.Combine(PlayerLoopHost.AssetsRoot, "Resources"); }
		}

		// A path under Assets/Resources/ without the file's extension, as in the engine.
		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = AssetFiles.Find(ResourcesRoot, path);
			if (file == null)
			{
				return null;
			}
			string key = file + "|" + systemTypeInstance.FullName;
			if (!loaded.TryGetValue(key, out Object asset) || !asset)
			{
				asset = AssetFiles.Read(file, systemTypeInstance);
				if (asset == null)
				{
					return null;
				}
				loaded[key] = asset;
			}
			return asset;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> pair in loaded.Where(p => ReferenceEquals(p.Value, assetToUnload)).ToList())
			{
				loaded.Remove(pair.Key);
			}
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			loaded.Clear();
			return new AsyncOperation { isDone = true };
		}
	}

	// Stand-in for the Unity engine: a text or binary file shipped as an asset.
	public class TextAsset : Object
	{
		internal byte[] data = new byte[0];

		public byte[] bytes
		{
			get { return (byte[])this.data.Clone(); }
		}

		public string text
		{
			get { return AssetFiles.DecodeText(this.data); }
		}
	}

	// Stand-in for the Unity engine: an asset bundle, here a folder of asset files.
	public class AssetBundle : Object
	{
		internal string root;

		public bool Contains(string name)
		{
			return this.root != null && AssetFiles.Find(this.root, name) != null;
		}

		public Object Load(string name)
		{
			return this.Load(name, typeof(Object));
		}

		public Object Load(string name, Type type)
		{
			string file = this.root == null ? null : AssetFiles.Find(this.root, name);
			return file == null ? null : AssetFiles.Read(file, type);
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			this.root = null;
			this.destroyed = true;
		}
	}

	// Finding and reading asset files: text kinds become TextAsset, images a blank Texture2D of the image's size, fonts a Font.
	internal static class AssetFiles
	{
		private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".bmp", ".gif" };
		private static readonly string[] FontExtensions = { ".ttf", ".otf" };

		// The file at root/name as given, or else a file whose path without extension is root/name.
		internal static string Find(string root, string name)
		{
			if (string.IsNullOrEmpty(name) || !Directory.Exists(root))
			{
				return null;
			}
			string full = Path.Combine(root, name.Replace('\\', '/'));
			if (File.Exists(full))
			{
				return full;
			}
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir))
			{
				return null;
			}
			string stem = Path.GetFileName(full);
			return Directory.GetFiles(dir)
				.Where(f => string.Equals(Path.GetFileNameWithoutExtension(f), stem, StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".meta", StringComparison.Ordinal))
				.OrderBy(f => f, StringComparer.Ordinal)
				.FirstOrDefault();
		}

		internal static Object Read(string file, Type type)
		{
			string ext = Path.GetExtension(file).ToLowerInvariant();
			Object asset;
			if (ImageExtensions.Contains(ext))
			{
				asset = MakeTexture(File.ReadAllBytes(file));
			}
			else if (FontExtensions.Contains(ext))
			{
				asset = new Font();
			}
			else
			{
				asset = new TextAsset { data = File.ReadAllBytes(file) };
			}
			asset.name = Path.GetFileNameWithoutExtension(file);
			return type.IsInstanceOfType(asset) ? asset : null;
		}

		// A blank texture as large as the image (the size is read from a PNG header; other formats give 1x1).
		internal static Texture2D MakeTexture(byte[] data)
		{
			int width = 1;
			int height = 1;
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			return new Texture2D(width, height);
		}

		internal static string DecodeText(byte[] data)
		{
			if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
			{
				return Encoding.UTF8.GetString(data, 3, data.Length - 3);
			}
			return Encoding.UTF8.GetString(data);
		}
	}
}
