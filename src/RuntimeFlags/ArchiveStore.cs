using System.IO;
using System.Text;
using UnityEngine;

namespace RuntimeFlags
{
	/// <summary>
	/// Values kept between runs, one file per key under the persistent data folder: texts
	/// (Add/GetValue) and protobuf objects (A/b).
	/// </summary>
	public class ArchiveStore
	{
		private static string PathOf(string key, string extension)
		{
			string folder = Path.Combine(Application.persistentDataPath, "archive");
			Directory.CreateDirectory(folder);
			StringBuilder name = new StringBuilder();
			foreach (char c in key)
			{
				name.Append(char.IsLetterOrDigit(c) || c == '.' || c == '-' || c == '_' ? c : '_');
			}
			return Path.Combine(folder, name + extension);
		}

		public void Add(string key, string value)
		{
			File.WriteAllText(ArchiveStore.PathOf(key, ".txt"), value ?? string.Empty);
		}

		/// <summary>
		/// The stored text; null when nothing is stored under the key.
		/// </summary>
		public string GetValue(string key)
		{
			string path = ArchiveStore.PathOf(key, ".txt");
			return File.Exists(path) ? File.ReadAllText(path) : null;
		}

		/// <summary>
		/// Stores the object and returns it.
		/// </summary>
		public T A<T>(string key, T value)
		{
			File.WriteAllBytes(ArchiveStore.PathOf(key, ".bin"), Serializer2.Write(value));
			return value;
		}

		/// <summary>
		/// The stored object; null when nothing (readable) is stored under the key.
		/// </summary>
		public T b<T>(string key) where T : class
		{
			string path = ArchiveStore.PathOf(key, ".bin");
			return File.Exists(path) ? Serializer2.A<T>(File.ReadAllBytes(path)) : null;
		}
	}
}
