using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Physics;

namespace Caching{
	public sealed class TextureCache{
		//register a texture modified by this collection
		public void Pin(UnityEngine.Object texture)
		{
			if (this.pinned.IndexOf(texture) < 0)
			{
				this.pinned.Add(texture);
			}
		}

		//free a texture modified within this collection
		public void Unpin(UnityEngine.Object texture)
		{
			this.pinned.Remove(texture);
		}
		
		//modified texture by this collection
		private System.Collections.Generic.List<UnityEngine.Object> pinned = new System.Collections.Generic.List<UnityEngine.Object>();

		private System.Collections.Generic.Dictionary<string, TextureEntry> entries = new System.Collections.Generic.Dictionary<string, TextureEntry>();
		private float lastUpdate;
		public const float DefaultDropAfter = 1f;

		//create or retrieve existing TextureEntry
		public TextureEntry GetOrCreate(string key, UnityEngine.Texture2D texture)
		{
			if (this.entries.ContainsKey(key))
			{
				return this.entries[key];
			}
			TextureEntry entry = new TextureEntry();
			entry.Texture = texture;
			this.entries[key] = entry;
			return entry;
		}

		//remove texture that are no longer needed
		public void Update(float keepUntil, float dropAfter = 1)
		{
			// Runs at most once for each increase of keepUntil. Repeated or earlier values are
			// ignored.
			if (this.lastUpdate >= keepUntil || this.entries.Count == 0)
			{
				return;
			}
			this.lastUpdate = keepUntil;
			// The keys are copied into a list first, because removing from the dictionary while
			// enumerating it would throw.
			System.Collections.Generic.List<string> expired = (
				from l in this.entries
				where !l.Value.Update(dropAfter, l.Key)
				select l.Key)
				.ToList<string>();
			foreach (string current in expired)
			{
				TextureEntry entry = this.entries[current];
				// Destroys the texture itself, so any outside reference to it becomes invalid.
				UnityEngine.Object.Destroy(entry.Texture);
				this.entries.Remove(current);
			}
		}
		
		//full cleanup of this collection
		public void ClearAll()
		{
			foreach (System.Collections.Generic.KeyValuePair<string, TextureEntry> current in this.entries)
			{
				UnityEngine.Object.Destroy(current.Value.Texture);
			}
			// The dictionary is cleared only after the loop, since changing it during the foreach
			// would throw.
			this.entries.Clear();
		}

		//get TextureEntry if exists, otherwise return null
		public TextureEntry Find(string key)
		{
			if (this.entries.ContainsKey(key))
			{
				return this.entries[key];
			}
			return null;
		}
	}
}
