// Stand-in for the Unity engine: WWW downloads, read for real from file:// and loopback http:// URLs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		private static readonly List<WWW> pending = new List<WWW>();
		private readonly Task task;
		private byte[] data;
		private string errorText;
		private bool done;
		private string cacheKey;

		public WWW(string url)
		{
			this.url = url;
			this.task = this.Fetch();
			lock (pending)
			{
				pending.Add(this);
			}
		}

		public string url { get; private set; }

		public bool isDone
		{
			get { return this.done; }
		}

		public float progress
		{
			get { return this.done ? 1f : 0f; }
		}

		// Null when the download worked; else the reason, as in the engine.
		public string error
		{
			get { return this.done ? this.errorText : null; }
		}

		public byte[] bytes
		{
			get { return this.done && this.data != null ? this.data : new byte[0]; }
		}

		public string text
		{
			get { return this.done && this.data != null ? AssetFiles.DecodeText(this.data) : string.Empty; }
		}

		public Texture2D texture
		{
			get
			{
				Texture2D t = AssetFiles.MakeTexture(this.bytes);
				t.name = Path.GetFileNameWithoutExtension(new Uri(this.url).AbsolutePath);
				return t;
			}
		}

		// A bundle is a folder of asset files: the URL's folder, or the folder named like the file without its extension;
		// a bundle downloaded over http is a zip archive of that folder, unpacked into the temporary cache.
		public AssetBundle assetBundle
		{
			get
			{
				if (!this.done || this.errorText != null)
				{
					return null;
				}
				string folder;
				if (!this.url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
				{
					if (this.data == null || this.data.Length < 4 || this.data[0] != (byte)'P' || this.data[1] != (byte)'K')
					{
						return null;
					}
					folder = Path.Combine(Path.GetTempPath(), "bundles-" + Guid.NewGuid().ToString("N"), Path.GetFileNameWithoutExtension(new Uri(this.url).AbsolutePath));
					System.IO.Compression.ZipFileExtensions.ExtractToDirectory(new System.IO.Compression.ZipArchive(new MemoryStream(this.data)), folder);
					return new AssetBundle { root = folder, name = Path.GetFileName(folder) };
				}
				string path = new Uri(this.url).LocalPath;
				folder = Directory.Exists(path) ? path : Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path));
				if (!Directory.Exists(folder))
				{
					return null;
				}
				if (this.cacheKey != null)
				{
					Caching.cached.Add(this.cacheKey);
				}
				return new AssetBundle { root = folder, name = Path.GetFileName(folder) };
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			WWW www = new WWW(url);
			www.cacheKey = url + "#" + version;
			return www;
		}

		public static string EscapeURL(string s)
		{
			return System.Web.HttpUtility.UrlEncode(s);
		}

		public void Dispose()
		{
			lock (pending)
			{
				pending.Remove(this);
			}
		}

		private async Task Fetch()
		{
			try
			{
				// An address without a scheme is taken as http://, as the engine does.
				Uri uri = new Uri(this.url.Contains("://") ? this.url : "http://" + this.url);
				if (uri.IsFile)
				{
					string path = uri.LocalPath;
					this.data = Directory.Exists(path) ? new byte[0] : await File.ReadAllBytesAsync(path).ConfigureAwait(false);
				}
				else if ((uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && !uri.IsLoopback)
				{
					// The player reaches only this machine: any other host is not reachable.
					this.errorText = "Couldn't resolve host '" + uri.Host + "'";
				}
				else if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
				{
					using (HttpResponseMessage response = await client.GetAsync(uri).ConfigureAwait(false))
					{
						this.data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						if (!response.IsSuccessStatusCode)
						{
							this.errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
						}
					}
				}
				else
				{
					this.errorText = "unsupported URL";
				}
			}
			catch (Exception e)
			{
				this.errorText = e is FileNotFoundException || e is DirectoryNotFoundException ? "Couldn't open file " + this.url : e.Message;
			}
		}

		// Called by the player loop before each frame: downloads asked for earlier finish now, so runs repeat exactly.
		internal static void WaitForPending()
		{
			WWW[] list;
			lock (pending)
			{
				list = pending.ToArray();
				pending.Clear();
			}
			foreach (WWW www in list)
			{
				try
				{
					www.task.Wait();
				}
				catch (AggregateException)
				{
				}
				www.done = true;
			}
		}
	}
}
