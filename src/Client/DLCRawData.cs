namespace Client
{
	public class ContentKey
	{
		public string Key;
	}

	public class TypedContentKey<T> : ContentKey
	{
		public TypedContentKey(string key)
		{
			this.Key = key;
		}
	}

	public class ContentException : System.Exception
	{
		protected ContentException(string message) : base(message)
		{
		}

		protected ContentException(string message, System.Exception innerException) : base(message, innerException)
		{
		}
	}

	public abstract class ContentSource
	{
		public string Path;

		public bool LogErrors = true;

		protected ContentSource(string path, bool logErrors)
		{
			this.Path = path;
			this.LogErrors = logErrors;
		}

		/// <summary>
		/// Implementations return null on failure instead of throwing, except where noted.
		/// </summary>
		public abstract byte[] GetBytes();

		public abstract string GetText();
	}

	public class BytesContentSource : ContentSource
	{
		private byte[] data;

		public BytesContentSource(string path, byte[] data, bool logErrors) : base(path, logErrors)
		{
			this.data = data;
		}

		public override byte[] GetBytes()
		{
			return this.data;
		}

		public override string GetText()
		{
			// A null data array makes the UTF-8 decode throw.
			return System.Text.Encoding.UTF8.GetString(this.data);
		}
	}

	public class FileContentSource : ContentSource
	{
		public FileContentSource(string path, bool logErrors) : base(path, logErrors)
		{
		}

		public override byte[] GetBytes()
		{
			byte[] array = Logger.A(new System.IO.FileInfo(this.Path));
			// A failed read returns null and logs only when LogErrors is set.
			if (array == null && this.LogErrors)
			{
				Logger.Error("failed to read file '" + this.Path + "'", null);
			}
			return array;
		}

		public override string GetText()
		{
			try
			{
				string result;
				// FileShare.ReadWrite allows reading a file that another process currently has
				// open for writing.
				using (System.IO.Stream stream = new System.IO.FileStream(this.Path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
				{
					using (System.IO.StreamReader streamReader = new System.IO.StreamReader(stream))
					{
						result = streamReader.ReadToEnd();
					}
				}
				return result;
			}
			catch (System.Exception ex)
			{
				if (this.LogErrors)
				{
					// This logs the inner exception when there is one, because it usually holds
					// the real cause. Any failure yields null.
					Logger.LogException("Failed to load " + this.Path, ex.InnerException ?? ex, null);
				}
			}
			return null;
		}
	}

	public class AssetBundleContentSource : ContentSource
	{
		private MagicBehaviour owner;

		public AssetBundleContentSource(string path, bool logErrors, MagicBehaviour owner) : base(path, logErrors)
		{
			this.owner = owner;
		}

		public override byte[] GetBytes()
		{
			UnityEngine.TextAsset textAsset = this.LoadTextAsset();
			byte[] result;
			if (textAsset == null)
			{
				result = null;
			}
			else
			{
				result = textAsset.bytes;
			}
			return result;
		}

		public override string GetText()
		{
			UnityEngine.TextAsset textAsset = this.LoadTextAsset();
			string result;
			if (textAsset == null)
			{
				result = null;
			}
			else
			{
				result = textAsset.text;
			}
			return result;
		}

		private UnityEngine.TextAsset LoadTextAsset()
		{
			// The "as" cast means an asset that exists but is not a TextAsset counts as a failed
			// load.
			UnityEngine.Object @object = AssetBundleManager.LoadAssetWithDependencies(this.owner, this.Path, true) as UnityEngine.TextAsset;
			UnityEngine.TextAsset result;
			if (@object == null)
			{
				if (!this.LogErrors)
				{
					result = null;
				}
				else
				{
					Logger.Error("AssetBundleManager failed to load '" + this.Path + "'", null);
					result = null;
				}
			}
			else
			{
				result = (UnityEngine.TextAsset)@object;
			}
			return result;
		}
	}

	public class ResourcesContentSource : ContentSource
	{
		public ResourcesContentSource(string path, bool logErrors) : base(path, logErrors)
		{
		}

		public override byte[] GetBytes()
		{
			UnityEngine.TextAsset textAsset = this.LoadTextAsset();
			byte[] result;
			if (textAsset == null)
			{
				result = null;
			}
			else
			{
				result = textAsset.bytes;
			}
			return result;
		}

		public override string GetText()
		{
			UnityEngine.TextAsset textAsset = this.LoadTextAsset();
			string result;
			if (textAsset == null)
			{
				result = null;
			}
			else
			{
				result = textAsset.text;
			}
			return result;
		}

		private UnityEngine.TextAsset LoadTextAsset()
		{
			UnityEngine.TextAsset result;
			// Resources.Load only reaches files under a Resources folder, and it needs the path
			// relative to that folder.
			if (!this.Path.StartsWith("Assets/Resources/"))
			{
				if (this.LogErrors)
				{
					Logger.Error("can not load '" + this.Path + "' from Resources, path does not start with 'Assets/Resources/'", null);
				}
				result = null;
			}
			else
			{
				// The extension is dropped because Resources.Load expects none. For example,
				// "Assets/Resources/Cfg/a.txt" becomes "Cfg/a".
				string text = this.Path.Substring("Assets/Resources/".Length);
				int num = text.LastIndexOf('.');
				// The check num > 0 keeps a name that starts with a dot intact.
				if (num > 0)
				{
					text = text.Remove(num);
				}
				result = (UnityEngine.Resources.Load(text) as UnityEngine.TextAsset);
			}
			return result;
		}
	}
}
