/*
 * Downloads one archive per asset type from GetAssetTypes, keeps archives in static lists and
 * looks up asset bytes across them. Enter loads archives cached by earlier runs where caching is
 * allowed, starts a round of downloads and asks for a new round whenever the state queue changes.
 * UpdateOrdered handles each finished download, and once all are done it reloads configuration and
 * localization, broadcasts ArchiveLoadedMessage, calls the queued callbacks and clears the round.
 * Lookups search session archives, then downloaded ones, then cached ones, trying version-prefixed
 * names from newest to oldest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client;
using Pipes;
using UnityEngine;

public class LiveAssetManager : State
{
	public class ArchiveLoadedMessage
	{
	}

	private class AssetRequest
	{
		public Type assetType;

		public WWW download;

		public bool isProcessed;

		public string assetName;

		public AssetRequest(string url, string name, Type type)
		{
			// A WWW starts downloading as soon as it is constructed, so all requests of a round
			// run at the same time.
			this.download = new WWW(url);
			this.assetType = type;
			this.assetName = name;
			this.isProcessed = false;
		}
	}

	private static List<RuntimeFlags.AssetArchive> sessionArchives = new List<RuntimeFlags.AssetArchive>();

	private static List<RuntimeFlags.AssetArchive> downloadedArchives = new List<RuntimeFlags.AssetArchive>();

	private static List<RuntimeFlags.AssetArchive> cachedArchives = new List<RuntimeFlags.AssetArchive>();

	private static Dictionary<string, Type> assetTypes = null;

	/// <summary>
	/// Set once a round ends with no download errors; after that RequestLatestArchive starts no new
	/// downloads.
	/// </summary>
	private bool hasLatestArchive = false;

	private List<LiveAssetManager.AssetRequest> pendingRequests = null;

	private event Action<bool> loadCompleted;

	private int requestCount;

	public bool HasLatestArchive
	{
		get
		{
			// While this feature toggle is on, the getter reports true whatever the field holds,
			// so no downloads are started.
			return Client.Logger.IsEnabled(RuntimeFlags.FeatureToggles.aij) || this.hasLatestArchive;
		}
		set
		{
			this.hasLatestArchive = value;
		}
	}

	private static bool CanCacheArchives
	{
		get
		{
			RuntimePlatform platform = Application.platform;
			// Caching is off only on the Windows web player and in the Windows editor.
			return platform != RuntimePlatform.WindowsWebPlayer && platform != RuntimePlatform.WindowsEditor;
		}
	}

	public override void Enter()
	{
		base.Enter();
		this.requestCount = 0;
		// assetTypes is static and reassigned on every Enter; LoadCachedArchives and
		// RequestLatestArchive both read it, so it must be set first.
		LiveAssetManager.assetTypes = this.GetAssetTypes();
		if (LiveAssetManager.CanCacheArchives)
		{
			LiveAssetManager.LoadCachedArchives();
		}
		this.RequestLatestArchive(null);
		State.ar<StateQueueManager>().A(new Action<StateQueueManager>(this.OnStateQueueChanged));
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (this.pendingRequests != null)
		{
			using (List<LiveAssetManager.AssetRequest>.Enumerator enumerator = this.pendingRequests.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					LiveAssetManager.AssetRequest current = enumerator.Current;
					// isProcessed stops a finished download from being handled again on later
					// frames while others are still running.
					if (current.download.isDone && !current.isProcessed)
					{
						this.ProcessRequest(current);
					}
				}
			}
			// The round is complete when every download is done; with no asset types the list is
			// empty and this is true on the first update.
			if (this.pendingRequests.All((LiveAssetManager.AssetRequest request) => request.download.isDone))
			{
				// Configuration is reloaded only if it had already been loaded; localization is
				// always reloaded, and the message is sent even when some downloads failed.
				if (BuildConfiguration.AppConfigStore.IsLoaded())
				{
					BuildConfiguration.AppConfigStore.Load();
				}
				Localizer.Reload();
				ControlNode.A(new LiveAssetManager.ArchiveLoadedMessage(), true);
				// Only download errors clear this flag; an archive that failed to deserialize in
				// ProcessRequest does not.
				bool flag = true;
				using (List<LiveAssetManager.AssetRequest>.Enumerator enumerator2 = this.pendingRequests.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						LiveAssetManager.AssetRequest current = enumerator2.Current;
						if (!current.download.isDone || current.download.error != null)
						{
							Client.Logger.Error(string.Concat(new object[]
							{
								"liveasset request ",
								current.assetName,
								" failed with error ",
								current.download.error
							}), null);
							flag = false;
						}
					}
				}
				if (flag)
				{
					this.HasLatestArchive = true;
					Client.Logger.B(LogCat.NETWORK, "liveassets successfully loaded, archive count = " + LiveAssetManager.downloadedArchives.Count, null);
				}
				if (this.loadCompleted != null)
				{
					// Callbacks receive true on failure and false on success, the inverse of the
					// flag.
					this.loadCompleted(!flag);
				}
				// Clearing pendingRequests to null lets the next RequestLatestArchive start a new
				// round, and each callback is called once and then dropped.
				this.requestCount = 0;
				this.loadCompleted = null;
				this.pendingRequests.Clear();
				this.pendingRequests = null;
			}
		}
	}

	public void AddSessionAsset(byte[] data)
	{
		// Session archives are searched first, so their entries take precedence over downloaded
		// and cached ones.
		byte[] decompressed = Compression.A(data);
		RuntimeFlags.AssetArchive archive = RuntimeFlags.Serializer2.A<RuntimeFlags.AssetArchive>(decompressed);
		if (archive == null)
		{
			Client.Logger.Error("AddSessionAsset, failed to deserialize", null);
		}
		else
		{
			LiveAssetManager.sessionArchives.Add(archive);
		}
	}

	public virtual Dictionary<string, Type> GetAssetTypes()
	{
		return new Dictionary<string, Type>();
	}

	public void RequestLatestArchive(Action<bool> callback = null)
	{
		// The callback is registered before the other checks, so a caller who joins a round
		// already in progress is called when that round ends.
		if (callback != null)
		{
			this.loadCompleted = (Action<bool>)Delegate.Combine(this.loadCompleted, callback);
		}
		if (this.pendingRequests != null)
		{
			return;
		}
		if (this.HasLatestArchive)
		{
			// With the latest archive already held, the callback is called at once with false,
			// meaning success.
			if (callback != null)
			{
				callback(false);
			}
			return;
		}
		this.pendingRequests = new List<LiveAssetManager.AssetRequest>();
		foreach (string current in LiveAssetManager.assetTypes.Keys)
		{
			string text = LiveAssetManager.GetArchiveFileName(LiveAssetManager.assetTypes[current]);
			// For example, a type named Foo gives UpdateBaseUrl + "/liveassets_Foo.par.bin?r="
			// followed by the value from UpdateManager.ah().
			string text2 = UpdateManager.UpdateBaseUrl + "/" + text + "?r=" + UpdateManager.ah();
			LiveAssetManager.AssetRequest item = new LiveAssetManager.AssetRequest(text2, current, LiveAssetManager.assetTypes[current]);
			this.pendingRequests.Add(item);
		}
	}

	public static string GetArchiveFileName(Type type)
	{
		return "liveassets_" + type.Name + ".par.bin";
	}

	public static byte[] GetAssetBytes(string name)
	{
		// For example, MainBundleVersion 3 tries "3/name", "2/name", "1/name" and "0/name", then
		// plain "name"; in the editor the search starts at 1.
		int num = Application.isEditor ? 1 : BuildInfo.A().MainBundleVersion;
		for (int i = num; i >= 0; i--)
		{
			byte[] array = LiveAssetManager.FindAssetBytes(i + "/" + name);
			if (array != null)
			{
				return array;
			}
		}
		return LiveAssetManager.FindAssetBytes(name);
	}

	/// <summary>
	/// Within each list the first archive holding the name wins, in the order the archives were
	/// added.
	/// </summary>
	private static byte[] FindAssetBytes(string name)
	{
		foreach (RuntimeFlags.AssetArchive current in LiveAssetManager.sessionArchives)
		{
			byte[] array = current.A(name);
			if (array != null)
			{
				return array;
			}
		}
		foreach (RuntimeFlags.AssetArchive current2 in LiveAssetManager.downloadedArchives)
		{
			byte[] array2 = current2.A(name);
			if (array2 != null)
			{
				return array2;
			}
		}
		foreach (RuntimeFlags.AssetArchive current3 in LiveAssetManager.cachedArchives)
		{
			byte[] array3 = current3.A(name);
			if (array3 != null)
			{
				return array3;
			}
		}
		return null;
	}

	private static void LoadCachedArchives()
	{
		if (LiveAssetManager.assetTypes == null)
		{
			Client.Logger.Error("LiveAssetManager: Assets null!!!", null);
			return;
		}
		// One cache entry is read per asset-type key, and keys with no stored archive are skipped.
		foreach (string current in LiveAssetManager.assetTypes.Keys)
		{
			RuntimeFlags.ArchiveStore store = new RuntimeFlags.ArchiveStore();
			RuntimeFlags.AssetArchive archive = store.b<RuntimeFlags.AssetArchive>(current);
			if (archive != null)
			{
				LiveAssetManager.cachedArchives.Add(archive);
			}
		}
	}

	private void ProcessRequest(LiveAssetManager.AssetRequest request)
	{
		if (request.isProcessed)
		{
			return;
		}
		// A download error is only logged; a good archive is added to downloadedArchives and,
		// where caching is allowed, stored under its asset name for LoadCachedArchives on a later
		// Enter.
		if (request.download.error == null)
		{
			byte[] decompressed = Compression.A(request.download.bytes);
			RuntimeFlags.AssetArchive archive = RuntimeFlags.Serializer2.A<RuntimeFlags.AssetArchive>(decompressed);
			if (archive == null)
			{
				Client.Logger.Error("failed to deserialize " + request.download.url, null);
			}
			else
			{
				LiveAssetManager.downloadedArchives.Add(archive);
				if (LiveAssetManager.CanCacheArchives)
				{
					RuntimeFlags.ArchiveStore store = new RuntimeFlags.ArchiveStore();
					store.A<RuntimeFlags.AssetArchive>(request.assetName, archive);
				}
			}
			Client.Logger.B(LogCat.NETWORK, "received latest liveasset archive from " + request.download.url + " size=" + request.download.bytes.Length, null);
		}
		else
		{
			Client.Logger.B(LogCat.NETWORK, string.Format("failed to download liveasset archive '{0}', error='{1}'", request.download.url, request.download.error), null);
		}
		request.isProcessed = true;
	}

	/// <summary>
	/// Each state-queue change asks for a new round, which does nothing while a round is running or
	/// once the latest archive is held.
	/// </summary>
	private void OnStateQueueChanged(StateQueueManager manager)
	{
		this.RequestLatestArchive(null);
	}
}
