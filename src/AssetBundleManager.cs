/*
 * Loads asset bundles, DLC bundles and scenes for State objects, and keeps reference counts of the
 * assets it hands out. RequestBundle, RequestDlcBundle and LoadScene create or reuse a BundleEntry
 * in _assetBundles, keyed by bundle name. CollectInformationForAssetLoading decides once whether
 * that entry is local or fetched from a URL and which version it uses; if it can't decide, the
 * caller's cancel handler runs at once. Each UpdateOrdered tick moves entries from Pending to
 * Downloading to Loaded, dispatches the ready or cancel handlers of their queued requests, starts
 * scene loads and drops finished or failed entries. Once no request has waited for a few ticks,
 * queued post-loading actions run one per tick; when none is left the manager goes idle until the
 * next request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BuildConfiguration;
using Client;
using Magic_Application;
using Magic_Application.DlcBundles;
using UnityEngine;
using Logger = Client.Logger;
using Object = UnityEngine.Object;

public partial class AssetBundleManager : State
{
	public enum LoadPriority
	{
		Primary = 0,
		Secondary = 1,
		Tertiary = 2
	}

	/// <summary>
	/// Lifecycle of a BundleEntry: the Add*Request methods create it as Pending, BeginDownload sets
	/// it to Downloading, and FinishRequest sets it to Loaded when the data (or, for local entries,
	/// the simulated delay) is ready. Only Loaded entries have their requests dispatched.
	/// </summary>
	private enum BundleState
	{
		Pending = 0,
		Downloading = 1,
		Loaded = 2
	}

	/// <summary>
	/// Per-bundle record shared by every request for the same name. The subclasses mark scene and
	/// DLC bundles, which FinishRequest, ExecuteRequest and UnloadBundle treat differently.
	/// </summary>
	private class BundleEntry
	{
		public AssetBundle loadedBundle;

		public string bundleName;

		/// <summary>
		/// Expected download size. Together with the WWW progress it feeds the byte counts of
		/// GetLoadingStatistics.
		/// </summary>
		public int sizeBytes;

		/// <summary>
		/// Set when Unity's cache already holds this url and version; such entries are left out of
		/// the byte statistics.
		/// </summary>
		public bool isCachedVersion;

		/// <summary>
		/// Local entries are never fetched over the network: BeginDownload creates no WWW, and
		/// FinishRequest marks them Loaded once the simulated delay has passed, without setting
		/// loadedBundle.
		/// </summary>
		public bool isLocal;

		/// <summary>
		/// Refreshed on every request. GetLoadingStatistics counts only entries requested after the
		/// last completed loading round.
		/// </summary>
		public double requestTime;

		public BundleState bundleState;

		public double downloadStartTime;

		public string url;

		/// <summary>
		/// Non-null while a download runs; FinishRequest sets it to null when the download ends,
		/// whether it failed or succeeded.
		/// </summary>
		public WWW wwwRequest;

		/// <summary>
		/// Requests waiting for this bundle. ExecuteRequest removes them once dispatched; the
		/// cancellation and failure paths remove them and call their cancel handlers.
		/// </summary>
		public List<PendingRequest> pendingRequests = new List<PendingRequest>();

		/// <summary>
		/// Below zero means no version, and BeginDownload then uses a plain WWW instead of the
		/// versioned cache.
		/// </summary>
		public int version = -1;

		public BundleEntry(string name)
		{
			bundleName = name;
			bundleState = BundleState.Pending;
		}
	}

	/// <summary>
	/// Callback pair shared by every request. isDispatched turns true once the ready or cancel
	/// handler has been queued or called. owner is what the cancel methods match on to find a
	/// state's request.
	/// </summary>
	private class RequestBase
	{
		public Action cancelHandler;

		public bool isDispatched;

		public Action readyHandler;

		public State owner;

		protected RequestBase(State state, Action ready, Action cancel)
		{
			owner = state;
			readyHandler = ready;
			cancelHandler = cancel;
		}
	}

	private class PendingRequest : RequestBase
	{
		public PendingRequest(State state, Action ready, Action cancel)
			: base(state, ready, cancel)
		{
		}
	}

	/// <summary>
	/// Work queued by QueuePostLoadingAction. CountAdditionalUpdates calls postLoadingAction, then
	/// calls readyHandler when it returns true and cancelHandler otherwise.
	/// </summary>
	private class DeferredAction : RequestBase
	{
		public K.PostLoadingAction postLoadingAction;

		public DeferredAction(State state, K.PostLoadingAction action, Action ready, Action cancel)
			: base(state, ready, cancel)
		{
			postLoadingAction = action;
		}
	}

	/// <summary>
	/// Keyed in _assetBundles by the scene bundle's Id. CollectInformationForAssetLoading checks
	/// sceneBundle against the precached scene list.
	/// </summary>
	private class SceneBundleEntry : BundleEntry
	{
		public XmlAppSceneBundle sceneBundle;

		public SceneBundleEntry(XmlAppSceneBundle bundle)
			: base(bundle.Id)
		{
			sceneBundle = bundle;
		}
	}

	private class DlcBundleEntry : BundleEntry
	{
		private string[] _contentNames;

		private TextAsset _tocAsset;

		public DlcBundleEntry(string name)
			: base(name)
		{
		}

		/// <summary>
		/// Reads the bundle's ToC.txt on the first call and caches both the asset and its non-empty
		/// lines, so later calls return the same array. Lines are split on \n or \r, so a \r\n line
		/// end yields no empty entry. Returns null while the bundle is not loaded or has no ToC.
		/// </summary>
		public string[] GetContentNames()
		{
			if (loadedBundle != null)
			{
				_tocAsset = (_tocAsset ?? (loadedBundle.Load("ToC.txt") as TextAsset));
				if (_tocAsset == null)
				{
					return null;
				}
				return _contentNames ?? (_contentNames = (from _s in _tocAsset.text.Split(new char[2]
				{
					'\n',
					'\r'
				})
				where !string.IsNullOrEmpty(_s)
				select _s).ToArray());
			}
			return null;
		}
	}

	/// <summary>
	/// A scene request. It stays in its bundle's pendingRequests after loading starts
	/// (isLoadStarted) until loadOperation is done or the blocking load completes, and only then is
	/// marked dispatched.
	/// </summary>
	private class SceneEntry : PendingRequest
	{
		public bool isLoadStarted;

		public bool isAdditive;

		public AsyncOperation loadOperation;

		public string levelName;

		public XmlAppSceneImport sceneImport;

		public double loadStartTime;

		public SceneEntry(State state, Action ready, Action cancel, XmlAppSceneImport scene, bool additive)
			: base(state, ready, cancel)
		{
			sceneImport = scene;
			isAdditive = additive;
		}
	}

	/// <summary>
	/// Copies the names at construction, so later changes to the passed sequence don't affect it.
	/// GetProgress goes through the AssetBundleManager instance on each call.
	/// </summary>
	public class BundleProgress
	{
		public string[] bundleNames;

		public BundleProgress(IEnumerable<string> names)
		{
			bundleNames = names.ToArray();
		}

		public float GetProgress()
		{
			return State.GetInstance<AssetBundleManager>().GetLoadProgress(bundleNames);
		}
	}

	/// <summary>
	/// Prefix of asset keys inside downloaded bundles; LoadAsset builds each key as this prefix, a
	/// '/', then the asset path.
	/// </summary>
	public const string BUNDLED_ASSET_PREFIX = "__BUNDLED_ASSET__";

	/// <summary>
	/// Caps the number of bundles in the Downloading state. BeginLoading also takes the free scene
	/// slots into account.
	/// </summary>
	private const int MAX_CONCURRENT_BUNDLES = 1;

	/// <summary>
	/// Starting value of _maxConcurrentScenesLoading, restored by ResetLoaderState.
	/// </summary>
	private const int MAX_CONCURRENT_SCENES = 1;

	public const string PRECACHED_ASSETS_PATH = "Assets/Resources/__PRECACHED_BUNDLES__";

	public const string PRECACHED_BUNDLES_XML = "Assets/Resources/__PRECACHED_BUNDLES__.xml";

	/// <summary>
	/// Appended to a scene's resource id when a local scene bundle is loaded outside the editor.
	/// </summary>
	public const string PRECACHED_SUFFIX = "__PRECACHED__";

	/// <summary>
	/// Free slots for asynchronous scene loads. It drops when LoadLevelAsync starts and rises in
	/// FinalizeLoadScene; while it is zero, BeginLoading starts no new downloads.
	/// </summary>
	private int _maxConcurrentScenesLoading;

	/// <summary>
	/// Scene bundles completed and removed since the last loading round ended. GetLoadingStatistics
	/// adds them to both bundle counts because they are no longer in _assetBundles.
	/// </summary>
	private int _completedSceneBundles;

	private float _timeLastLoadingFinished;

	/// <summary>
	/// True while nothing is queued, and UpdateOrdered does no work then. Every request method sets
	/// it to false, and CountAdditionalUpdates sets it back.
	/// </summary>
	private bool _allLoaded;

	/// <summary>
	/// True while a non-additive scene load is pending. It blocks another non-additive LoadScene
	/// and holds back additive scene loads in ExecuteRequest.
	/// </summary>
	private bool _sceneLoading;

	/// <summary>
	/// Consecutive updates in which no entry had a pending request.
	/// </summary>
	private int _additionalUpdatesWithoutLoading;

	private XmlPrecachedBundles _precachedBundlesXml;

	/// <summary>
	/// All known entries, keyed by bundle name (the scene bundle Id for scenes). Non-scene entries
	/// stay after dispatch so LoadAsset can search their loaded bundles.
	/// </summary>
	private Dictionary<string, BundleEntry> _assetBundles = new Dictionary<string, BundleEntry>();

	/// <summary>
	/// Queue of post-loading actions; CountAdditionalUpdates runs the first undispatched one and
	/// then removes the head.
	/// </summary>
	private List<DeferredAction> _postLoadingEntries = new List<DeferredAction>();

	/// <summary>
	/// Static reference counts per asset across all owners. ReleaseUnusedAssets unloads assets
	/// whose count is at or below zero.
	/// </summary>
	private static Dictionary<Object, int> _used = new Dictionary<Object, int>();

	/// <summary>
	/// Per-owner share of _used, so that ReleaseAssetsOwnedBy can subtract exactly what that owner
	/// added.
	/// </summary>
	private static Dictionary<MagicBehaviour, Dictionary<Object, int>> _activeOwners = new Dictionary<MagicBehaviour, Dictionary<Object, int>>();

	/// <summary>
	/// Set while a scene load is in progress; cleared by FinalizeLoadScene or by a failed async
	/// start.
	/// </summary>
	public XmlAppSceneImport CurrentlyLoadedScene { get; private set; }

	/// <summary>
	/// Loaded lazily from the XML on first access outside the editor. In the editor it stays null,
	/// so the precached checks take their editor branches or return false.
	/// </summary>
	public XmlPrecachedBundles PrecachedBundles
	{
		get
		{
			if (!global::UnityEngine.Application.isEditor && _precachedBundlesXml == null)
			{
				_precachedBundlesXml = XmlTools.LoadXml<XmlPrecachedBundles>("Assets/Resources/__PRECACHED_BUNDLES__.xml", true);
			}
			return _precachedBundlesXml;
		}
	}

	/// <summary>
	/// True only in the editor with the update manager disabled. Assets then come from the project
	/// files, and bundle requests are treated as local.
	/// </summary>
	public static bool UseAssetDatabase
	{
		get
		{
			if (!global::UnityEngine.Application.isEditor)
			{
				return false;
			}
			return !Logger.GetFileSystemConfig().GsEnableUpdateManager;
		}
	}

	protected bool IsNotWebPlayer()
	{
		return Logger.GetPlatform() != MagicPlatform.WEBPLAYER;
	}

	private bool IsNotMobile()
	{
		return Logger.GetPlatform() != MagicPlatform.MOBILE;
	}

	/// <summary>
	/// Unloads every bundle together with its loaded objects (Unload(true)) and forgets all entries
	/// and post-loading actions without calling any handler.
	/// </summary>
	public override void ReleaseAllBundles()
	{
		ReleaseStateAssets();
		base.ReleaseAllBundles();
		foreach (BundleEntry value in _assetBundles.Values)
		{
			if (value.loadedBundle != null)
			{
				value.loadedBundle.Unload(true);
			}
		}
		_assetBundles.Clear();
		_postLoadingEntries.Clear();
	}

	/// <summary>
	/// Restores the idle scheduling state: one free scene slot, no scene pending and _allLoaded
	/// true. Entries in _assetBundles are not touched.
	/// </summary>
	public override void ResetLoaderState()
	{
		base.ResetLoaderState();
		_maxConcurrentScenesLoading = MAX_CONCURRENT_SCENES;
		_timeLastLoadingFinished = 0f;
		_allLoaded = true;
		_sceneLoading = false;
		_additionalUpdatesWithoutLoading = 0;
	}

	/// <summary>
	/// Per-frame driver. It does nothing while idle or before the UpdateManager is initialized.
	/// </summary>
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (_allLoaded)
		{
			return;
		}
		UpdateManager uM = State.GetInstance<UpdateManager>();
		if (!((ControlNode)uM).IsInitialized())
		{
			return;
		}
		List<Action> list = new List<Action>();
		List<string> finished = new List<string>();
		// Starts downloads where slots allow and returns every Downloading entry; FinishRequest
		// then checks each one for completion or failure.
		List<BundleEntry> list2 = BeginLoading(finished);
		foreach (BundleEntry item in list2)
		{
			FinishRequest(item, finished);
		}
		// Dispatches the requests of Loaded entries. Handlers go into list and names to drop go
		// into finished, instead of acting at once.
		foreach (BundleEntry value in _assetBundles.Values)
		{
			ExecuteRequest(value, list, finished);
		}
		// Handlers run only after the loops, so a handler that requests or cancels bundles does
		// not change _assetBundles or a request list while it is being enumerated. Removal comes
		// first, so a handler asking again for a finished name gets a fresh entry.
		finished.ForEach(RemoveRequest);
		list.ForEach(_action => _action());
		// Runs last because it decides from this tick's state whether loading has settled.
		CountAdditionalUpdates();
	}

	/// <summary>
	/// Marks the manager busy so UpdateOrdered runs. The action starts only after loading has been
	/// idle for several updates (see CountAdditionalUpdates).
	/// </summary>
	public void QueuePostLoadingAction(State state, string name, K.PostLoadingAction action, Action ready, Action cancelled)
	{
		_allLoaded = false;
		Logger.Log(LogCat.STREAMING, "State '" + state + "' scheduled PostLoadingAction " + name, null);
		_postLoadingEntries.Add(new DeferredAction(state, action, ready, cancelled));
	}

	/// <summary>
	/// Returns the ToC lines of a loaded DLC bundle. It returns null, with an optional error log,
	/// when the DlcManager isn't ready, or the name is unknown, not a DLC entry, or not loaded yet.
	/// Offline DLC entries are local and never get a loadedBundle, so they return null here.
	/// </summary>
	internal string[] GetDlcBundleContent(string name, bool verbose = true)
	{
		if (!DlcManager.Ready)
		{
			if (verbose)
			{
				Logger.LogError(LogCat.DLC, "GetDlcBundleContent: DlcManager is not ready yet", null);
			}
			return null;
		}
		BundleEntry value;
		if (_assetBundles.TryGetValue(name, out value) && value is DlcBundleEntry)
		{
			DlcBundleEntry dlcBundleEntry = value as DlcBundleEntry;
			if (dlcBundleEntry.loadedBundle != null)
			{
				return dlcBundleEntry.GetContentNames();
			}
			if (verbose)
			{
				Logger.LogError(LogCat.DLC, "GetDlcBundleContent/online: bundle '" + name + "' didn't finish loading yet, so assets are not accessible", null);
			}
			return null;
		}
		if (verbose)
		{
			if (value != null)
			{
				Logger.LogError(LogCat.DLC, "GetDlcBundleContent: bundle '" + name + "' is not a Dlc bundle", null);
			}
			else
			{
				Logger.LogError(LogCat.DLC, "GetDlcBundleContent: bundle '" + name + "' was not requested for loading", null);
			}
		}
		return null;
	}

	/// <summary>
	/// Lists the asset names of a bundle. With useOuter in AssetDatabase mode, the names come from
	/// the bundle's configured directories. Otherwise they come from an index: the precached
	/// __INDEX__ resource for local entries (or the AssetDatabase in the editor), or __INDEX__.xml
	/// inside the loaded bundle for remote ones. Any missing step returns null; FinishRequest calls
	/// this with verbose false to check that a download is usable.
	/// </summary>
	public string[] GetBundleContent(string name, bool useOuter = true, bool verbose = true)
	{
		if (useOuter && UseAssetDatabase)
		{
			return GetBundleAssetNamesFromAssetDatabase(name, verbose);
		}
		BundleEntry value;
		if (!_assetBundles.TryGetValue(name, out value))
		{
			if (verbose)
			{
				Logger.LogError(LogCat.STREAMING, "GetBundleContent: bundle '" + name + "' not known", null);
			}
			return null;
		}
		TextAsset textAsset;
		if (value.isLocal)
		{
			if (global::UnityEngine.Application.isEditor)
			{
				return GetBundleAssetNamesFromAssetDatabase(name, verbose);
			}
			// Resource path is __PRECACHED_BUNDLES__/ followed by the bundle name and __INDEX__.
			textAsset = (Resources.Load("__PRECACHED_BUNDLES__".Replace("Assets/Resources/", string.Empty) + "/" + value.bundleName + "__INDEX__") as TextAsset);
		}
		else
		{
			if (value.loadedBundle == null)
			{
				if (verbose)
				{
					Logger.LogError(LogCat.STREAMING, "GetBundleContent: bundle '" + name + "' not loaded", null);
				}
				return null;
			}
			textAsset = (value.loadedBundle.Load("__INDEX__.xml") as TextAsset);
		}
		if (textAsset == null)
		{
			if (verbose)
			{
				Logger.LogError(LogCat.STREAMING, "GetBundleContent: bundle '" + name + "' does not contain an index", null);
			}
			return null;
		}
		XmlAssetBundleContent xmlAssetBundleContent = XmlTools.LoadXmlFromString(textAsset.text, null, true, null) as XmlAssetBundleContent;
		if (xmlAssetBundleContent == null)
		{
			if (verbose)
			{
				Logger.LogError(LogCat.STREAMING, "GetBundleContent: bundle '" + name + "' could not deserialize index", null);
			}
			return null;
		}
		return xmlAssetBundleContent.Names;
	}

	/// <summary>
	/// Returns -1 for unknown names; otherwise the entry's version, which stays -1 when no version
	/// was assigned.
	/// </summary>
	public int GetBundleVersion(string name)
	{
		BundleEntry value;
		if (!_assetBundles.TryGetValue(name, out value))
		{
			return -1;
		}
		return value.version;
	}

	/// <summary>
	/// Totals for a loading display, covering entries requested since the last loading round ended.
	/// Every such entry counts as gathered, and as bundled once it has no pending request.
	/// Completed scene bundles and post-loading actions count too; actions count as bundled once
	/// dispatched. Cached or local entries add no bytes.
	/// </summary>
	public void GetLoadingStatistics(out int bytesBundled, out int bytesGathered, out int bundlesBundled, out int bundlesGathered)
	{
		bytesBundled = 0;
		bytesGathered = 0;
		bundlesBundled = _completedSceneBundles;
		bundlesGathered = _completedSceneBundles;
		IEnumerable<BundleEntry> enumerable = from _value in _assetBundles.Values
		where _value.requestTime >= _timeLastLoadingFinished
		select _value;
		int num = 0;
		int num2 = 0;
		foreach (BundleEntry item in enumerable)
		{
			// Still downloading, but no request is waiting for it.
			bool flag = (item.pendingRequests == null || item.pendingRequests.Count == 0) && item.wwwRequest != null;
			bundlesGathered++;
			if (item.pendingRequests == null || item.pendingRequests.Count == 0)
			{
				bundlesBundled++;
			}
			if (item.isCachedVersion || item.isLocal)
			{
				continue;
			}
			int num3 = 0;
			if (item.wwwRequest != null)
			{
				num3 = (int)(item.wwwRequest.progress * item.sizeBytes);
			}
			else if (item.bundleState == BundleState.Loaded)
			{
				num3 = item.sizeBytes;
			}
			// Example: a waited-for 1000-byte bundle at 50% gives 1000 gathered and 500 bundled.
			// An unwaited 2000-byte bundle at 25% adds 2000 and 500 only because 1000 differs from
			// 500, giving 3000 and 1000. Once the waited-for bytes are complete, unwaited ones are
			// left out, so the totals read as finished.
			if (flag)
			{
				num2 += item.sizeBytes;
				num += num3;
				continue;
			}
			bytesGathered += item.sizeBytes;
			bytesBundled += num3;
		}
		if (bytesGathered != bytesBundled)
		{
			bytesGathered += num2;
			bytesBundled += num;
		}
		foreach (DeferredAction postLoadingEntry in _postLoadingEntries)
		{
			bundlesGathered++;
			if (postLoadingEntry.isDispatched)
			{
				bundlesBundled++;
			}
		}
	}

	/// <summary>
	/// Average completion of the named bundles: 1 for a loaded bundle, the WWW progress while
	/// downloading, 0 otherwise. Example: one loaded bundle and one at 0.4 give 1.4 / 2 = 0.7.
	/// Unknown names fire an assert and are not counted, and if nothing is counted the result is 1.
	/// Local entries have neither loadedBundle nor WWW, so they count 0.
	/// </summary>
	public float GetLoadProgress(string[] names)
	{
		float num = 0f;
		int num2 = 0;
		foreach (string key in names)
		{
			BundleEntry value;
			if (!_assetBundles.TryGetValue(key, out value))
			{
				Logger.Assert(false);
				continue;
			}
			if (value.loadedBundle != null)
			{
				num += 1f;
			}
			else if (value.wwwRequest != null)
			{
				num += value.wwwRequest.progress;
			}
			num2++;
		}
		if (num2 == 0)
		{
			return 1f;
		}
		return num / (float)num2;
	}

	/// <summary>
	/// Loads an asset and counts it for owner. If the path is not found and a dependencies section
	/// exists, it retries with each configured dependency inserted after the first path segment:
	/// for 'Props/Chair.prefab' and dependency 'Base' it tries 'Props/Base/Chair.prefab'. Paths
	/// without '/', or doFallback false, get no retry.
	/// </summary>
	public static Object LoadAssetWithDependencies(MagicBehaviour owner, string assetName, bool doFallback = true)
	{
		Object @object = State.GetInstance<AssetBundleManager>().LoadAsset(assetName);
		if (@object != null)
		{
			TrackAssetUsage(@object, owner);
			return @object;
		}
		if (!AppConfigStore.HasSection<XmlAppSectionDependencies>())
		{
			return null;
		}
		int num = assetName.IndexOf('/');
		if (num < 0)
		{
			return null;
		}
		if (!doFallback)
		{
			return null;
		}
		string text = assetName.Remove(num);
		string name = assetName.Substring(num + 1);
		XmlAppSectionDependencies xmlAppSectionDependencies = AppConfigStore.GetSection<XmlAppSectionDependencies>();
		foreach (string dependency in xmlAppSectionDependencies.Dependencies)
		{
			@object = State.GetInstance<AssetBundleManager>().LoadAsset(text + "/" + dependency + "/" + name);
			if (@object != null)
			{
				TrackAssetUsage(@object, owner);
				return @object;
			}
		}
		return null;
	}

	/// <summary>
	/// Resolves the id to a bundle and a scene. A scene listed in the package gets its own
	/// single-scene bundle named after the id; otherwise configured scene bundles are searched. An
	/// unknown id falls back, with a warning, to a scene whose resource path is the id itself.
	/// </summary>
	public void LoadScene(State state, string id, Action ready, Action cancelled, bool additive)
	{
		XmlAppSceneBundle scene;
		XmlAppSceneImport xmlAppSceneImport = (from _s in State.GetInstance<ApplicationArguments>().Package.Scenes
		where _s.GetSceneId().Equals(id)
		select _s).FirstOrDefault();
		if (xmlAppSceneImport != null)
		{
			scene = new XmlAppSceneBundle
			{
				Id = id,
				Scenes = new XmlAppSceneImport[1]
				{
					xmlAppSceneImport
				}
			};
		}
		else if (GetSceneBundle(id, out scene))
		{
			xmlAppSceneImport = scene.GetSceneImport(id);
		}
		else
		{
			Logger.LogWarning(LogCat.STREAMING, "LoadScene, sceneId '" + id + "' not configured, check packages.xml / bundles.xml", null);
			xmlAppSceneImport = new XmlAppSceneImport
			{
				ResourcePath = id,
				SceneId = id
			};
			scene = new XmlAppSceneBundle
			{
				Id = id,
				Scenes = new XmlAppSceneImport[1]
				{
					xmlAppSceneImport
				}
			};
		}
		// Only one non-additive load may be pending; a second one is refused with an error, and
		// neither of its handlers is called.
		if (!additive)
		{
			if (_sceneLoading)
			{
				Logger.LogError(LogCat.STREAMING, "LoadScene additive=false was called while another non-additive scene was still not done loading.", null);
				return;
			}
			_sceneLoading = true;
		}
		AddSceneRequest(scene, new SceneEntry(state, ready, cancelled, xmlAppSceneImport, additive));
	}

	/// <summary>
	/// The handlers run later from UpdateOrdered, or the cancel handler runs at once if the
	/// bundle's source can't be determined.
	/// </summary>
	public void RequestBundle(State state, string name, Action ready, Action cancelled)
	{
		AddBundleRequest(name, new PendingRequest(state, ready, cancelled));
	}

	public void RequestDlcBundle(State state, string name, Action ready, Action cancelled)
	{
		AddDlcRequest(name, new PendingRequest(state, ready, cancelled));
	}

	/// <summary>
	/// Finds the source file mapped to path in the selected package's preprocessing for the current
	/// build target; mappings without platforms apply to every target. Without a match it returns
	/// null, or path itself when fallback is true.
	/// </summary>
	public static string ResolveFileMapping(string path, bool fallback = false)
	{
		string selectedPackage = Logger.GetArguments().BsSelectedPackage;
		XmlAppPackage packageTemplate = AppConfigStore.GetSection<XmlAppSectionPackages>().GetPackageTemplate(Logger.GetBuildTarget(), selectedPackage);
		if (packageTemplate == null || packageTemplate.Preprocessing == null || packageTemplate.Preprocessing.FileMappings == null)
		{
			return (!fallback) ? null : path;
		}
		IEnumerable<XmlAppFileMapping> source = from _mapping in packageTemplate.Preprocessing.FileMappings
		where _mapping.Target.Equals(path) && (_mapping.Platforms == null || ArrayExtensions.ContainsTarget(_mapping.Platforms, Logger.GetBuildTarget()))
		select _mapping;
		string text = source.Select(_mapping => _mapping.Source).FirstOrDefault();
		return (!fallback || !string.IsNullOrEmpty(text)) ? text : path;
	}

	/// <summary>
	/// Subtracts this owner's counts from _used and forgets the owner. Nothing is unloaded until
	/// ReleaseUnusedAssets runs, and unknown owners are ignored.
	/// </summary>
	public static void ReleaseAssetsOwnedBy(MagicBehaviour owner)
	{
		if (_activeOwners.ContainsKey(owner))
		{
			Dictionary<Object, int> dictionary = _activeOwners[owner];
			foreach (KeyValuePair<Object, int> item in dictionary)
			{
				Object key = item.Key;
				if (_used.ContainsKey(key))
				{
					_used[key] -= item.Value;
				}
			}
			_activeOwners.Remove(owner);
		}
	}

	/// <summary>
	/// Adds one use to both the owner's count and the global count. GameObjects are refused with a
	/// warning, and a null asset or owner does nothing.
	/// </summary>
	public static void TrackAssetUsage(Object asset, MagicBehaviour owner)
	{
		if (asset != null && owner != null)
		{
			if (asset is GameObject)
			{
				Logger.LogWarning("SetUsedAsset: " + asset.name + " owned by " + owner + " is a GameObject. Don't keep track of this in AssetBundleManager", null);
				return;
			}
			if (!_activeOwners.ContainsKey(owner))
			{
				Dictionary<Object, int> dictionary = new Dictionary<Object, int>();
				dictionary.Add(asset, 1);
				_activeOwners.Add(owner, dictionary);
			}
			else if (!_activeOwners[owner].ContainsKey(asset))
			{
				_activeOwners[owner].Add(asset, 1);
			}
			else
			{
				_activeOwners[owner][asset]++;
			}
			if (_used.ContainsKey(asset))
			{
				_used[asset]++;
			}
			else
			{
				_used.Add(asset, 1);
			}
		}
	}

	/// <summary>
	/// Only a request that is still Pending can be cancelled. The first request owned by state is
	/// removed and its cancel handler called, and the entry is dropped once its request list is
	/// empty. Downloading or Loaded entries, and AssetDatabase mode, are left alone.
	/// </summary>
	public void CancelBundleRequest(State state, string name)
	{
		if (UseAssetDatabase)
		{
			return;
		}
		BundleEntry value;
		if (!_assetBundles.TryGetValue(name, out value))
		{
			return;
		}
		if (value.bundleState == BundleState.Pending)
		{
			PendingRequest entry = value.pendingRequests.Find(_e => _e.owner == state);
			if (entry != null)
			{
				value.pendingRequests.Remove(entry);
				SceneEntry sceneEntry = entry as SceneEntry;
				if (sceneEntry != null && !sceneEntry.isAdditive)
				{
					_sceneLoading = false;
				}
				entry.cancelHandler();
				if (value.pendingRequests.Select(_e => !_e.isDispatched).Count() == 0)
				{
					_assetBundles.Remove(name);
				}
			}
		}
	}

	/// <summary>
	/// Same steps as CancelBundleRequest, applied to DLC entries.
	/// </summary>
	public void CancelDlcRequest(State state, string name)
	{
		if (UseAssetDatabase)
		{
			return;
		}
		BundleEntry value;
		if (!_assetBundles.TryGetValue(name, out value))
		{
			return;
		}
		if (value.bundleState == BundleState.Pending)
		{
			PendingRequest entry = value.pendingRequests.Find(_e => _e.owner == state);
			if (entry != null)
			{
				value.pendingRequests.Remove(entry);
				SceneEntry sceneEntry = entry as SceneEntry;
				if (sceneEntry != null && !sceneEntry.isAdditive)
				{
					_sceneLoading = false;
				}
				entry.cancelHandler();
				if (value.pendingRequests.Select(_e => !_e.isDispatched).Count() == 0)
				{
					_assetBundles.Remove(name);
				}
			}
		}
	}

	/// <summary>
	/// Cancels state's scene request for id while its bundle is Pending or Downloading, and clears
	/// _sceneLoading for a non-additive request.
	/// </summary>
	public void StopSceneLoad(State state, string id)
	{
		BundleEntry value;
		XmlAppSceneBundle scene;
		// The bundle is looked up as LoadScene named it: a scene of the package's list or the
		// fallback has a bundle named after the scene id.
		string bundleId = id;
		if (!State.GetInstance<ApplicationArguments>().Package.Scenes.Any(_s => _s.GetSceneId().Equals(id)) && GetSceneBundle(id, out scene))
		{
			bundleId = scene.Id;
		}
		if (UseAssetDatabase)
		{
			return;
		}
		if (!_assetBundles.TryGetValue(bundleId, out value))
		{
			return;
		}
		SceneBundleEntry sceneBundleEntry = value as SceneBundleEntry;
		if (sceneBundleEntry == null)
		{
			Logger.Assert("StopLoadingScene(" + state.GetType().Name + "," + id + "): SceneBundleEntry expected");
			return;
		}
		if (sceneBundleEntry.bundleState != BundleState.Downloading && sceneBundleEntry.bundleState != BundleState.Pending)
		{
			return;
		}
		// A download in flight keeps the entry. If it later loads with no requests left,
		// ExecuteRequest unloads and removes the scene bundle.
		bool flag = false;
		if (sceneBundleEntry.wwwRequest != null)
		{
			flag = true;
		}
		SceneEntry sceneEntry = sceneBundleEntry.pendingRequests.OfType<SceneEntry>().Where(_entry => _entry.owner == state && _entry.sceneImport.GetSceneId().Equals(id)).FirstOrDefault();
		if (sceneEntry != null)
		{
			sceneBundleEntry.pendingRequests.Remove(sceneEntry);
			if (sceneEntry != null && !sceneEntry.isAdditive)
			{
				_sceneLoading = false;
			}
			sceneEntry.cancelHandler();
			if (sceneBundleEntry.pendingRequests.Select(_e => !_e.isDispatched).Count() == 0 && !flag)
			{
				Logger.Log(LogCat.STREAMING, "removing bundle " + bundleId, null);
				bool flag2 = _assetBundles.Remove(bundleId);
				Logger.Assert(flag2);
			}
		}
	}

	/// <summary>
	/// Matches the action by delegate equality and calls its cancel handler; an unknown action only
	/// logs an error.
	/// </summary>
	public void CancelPostLoadingAction(K.PostLoadingAction action)
	{
		DeferredAction postLoadingEntry = (from _e in _postLoadingEntries
		where _e.postLoadingAction == action
		select _e).FirstOrDefault();
		if (postLoadingEntry == null)
		{
			Logger.LogError(LogCat.STREAMING, "StopPostLoadingAction: action not found", null);
		}
		else
		{
			_postLoadingEntries.Remove(postLoadingEntry);
			postLoadingEntry.cancelHandler();
		}
	}

	/// <summary>
	/// Unloads by name; an unknown name only logs a warning.
	/// </summary>
	public void UnloadBundle2(string name)
	{
		BundleEntry value;
		if (!_assetBundles.TryGetValue(name, out value))
		{
			Logger.LogWarning(LogCat.STREAMING, "UnloadBundle(" + name + "): asset bundle not loaded", null);
		}
		else
		{
			UnloadBundle(value);
		}
	}

	/// <summary>
	/// Unloads every counted asset whose count is zero or below and forgets it; assets still in use
	/// are logged and kept. Candidates are collected first because _used can't be changed while it
	/// is enumerated.
	/// </summary>
	public static void ReleaseUnusedAssets()
	{
		List<Object> list = new List<Object>();
		foreach (KeyValuePair<Object, int> item2 in _used)
		{
			if (item2.Value > 0)
			{
				Logger.Log(LogCat.STREAMING, "could not delete asset " + item2.Key + ", ref count = " + item2.Value, null);
			}
			if (item2.Value <= 0)
			{
				list.Add(item2.Key);
			}
		}
		Logger.LogDebug(LogCat.STREAMING, "removing " + list.Count + " assets");
		foreach (Object item in list)
		{
			_used.Remove(item);
			Resources.UnloadAsset(item);
		}
	}

	/// <summary>
	/// Failure path. It cancels every request of the entry (iterating a copy of the list), clears
	/// _sceneLoading for non-additive scene requests, reports a DLC as Unloaded, and queues the
	/// name for removal at the end of UpdateOrdered.
	/// </summary>
	private void MarkForDeletion(BundleEntry bundleEntry, List<string> finishedNames)
	{
		foreach (PendingRequest entry in bundleEntry.pendingRequests.ToArray())
		{
			SceneEntry sceneEntry = entry as SceneEntry;
			if (sceneEntry != null && !sceneEntry.isAdditive)
			{
				_sceneLoading = false;
			}
			entry.cancelHandler();
		}
		if (bundleEntry is DlcBundleEntry)
		{
			State.GetInstance<DlcManager>().SetLoadedDlc(DlcManager.LoadState.Unloaded, bundleEntry.bundleName);
		}
		bundleEntry.pendingRequests.Clear();
		finishedNames.Add(bundleEntry.bundleName);
	}

	/// <summary>
	/// Follows the Dependency links of bundles configured for StandaloneWindows and returns them
	/// with the deepest dependency first: if A depends on B and B on C, the result is C, B, A. A
	/// failed lookup adds null and ends the walk.
	/// </summary>
	public List<XmlAppBundle> GetBundleChain(string id)
	{
		XmlAppSectionBundles instance = AppConfigStore.GetSection<XmlAppSectionBundles>();
		XmlAppBundle xmlAppBundle = instance.GetBundle(MagicBuildTarget.StandaloneWindows, id);
		List<XmlAppBundle> list = new List<XmlAppBundle>();
		list.Add(xmlAppBundle);
		while (xmlAppBundle != null && xmlAppBundle.Dependency != null && xmlAppBundle.Dependency.Length > 0)
		{
			xmlAppBundle = instance.GetBundle(MagicBuildTarget.StandaloneWindows, xmlAppBundle.Dependency);
			list.Add(xmlAppBundle);
		}
		List<XmlAppBundle> list2 = new List<XmlAppBundle>();
		for (int num = list.Count - 1; num >= 0; num--)
		{
			list2.Add(list[num]);
		}
		return list2;
	}

	/// <summary>
	/// Checks one Downloading entry. A local entry waits out the simulated delay, which is zero
	/// unless the SimulateLoadDelay feature is on, then becomes Loaded; in the editor, a bundle
	/// missing from bundles.xml fails instead. A remote entry stays Downloading until its WWW
	/// reports an error or is done.
	/// </summary>
	private void FinishRequest(BundleEntry value, List<string> finished)
	{
		double num = 0.0;
		if (Logger.IsFeatureEnabled(RuntimeFlags.FeatureToggles.SimulateLoadDelay))
		{
			num = Logger.GetArguments().GsSimulateLoadDelay;
		}
		double num2 = Logger.GetTime() - value.downloadStartTime;
		if (value.isLocal)
		{
			if (num2 >= num)
			{
				if (global::UnityEngine.Application.isEditor)
				{
					XmlAppSectionBundles instance = AppConfigStore.GetSection<XmlAppSectionBundles>();
					if (instance.GetBundle(Logger.GetBuildTarget(), value.bundleName) == null)
					{
						Logger.Log(LogCat.STREAMING, "assetbundle " + value.bundleName + " pseudo-download failed, not defined in bundles.xml", null);
						MarkForDeletion(value, finished);
						return;
					}
				}
				value.bundleState = BundleState.Loaded;
				double num3 = Logger.GetTime() - value.downloadStartTime;
				Logger.Log(LogCat.STREAMING, "assetbundle " + value.bundleName + " pseudo-downloaded in " + num3.ToString("0.000") + "s", null);
			}
			return;
		}
		string downloadUrl = value.wwwRequest.url;
		bool flag = true;
		if (value.wwwRequest.error != null)
		{
			Logger.Log(LogCat.STREAMING, "AssetBundleManager: could not download asset " + value.bundleName + ", version=" + value.version + ": " + value.wwwRequest.error + " (url=" + downloadUrl + ")", null);
			value.wwwRequest = null;
			flag = false;
		}
		else if (value.wwwRequest.isDone)
		{
			value.loadedBundle = value.wwwRequest.assetBundle;
			if (value.loadedBundle == null)
			{
				Logger.LogError(LogCat.STREAMING, "AssetBundleManager: could not instantiate assetbundle for asset " + value.bundleName + ", version=" + value.version + ", url=" + downloadUrl, null);
				flag = false;
			}
			value.wwwRequest = null;
		}
		// wwwRequest is null once the download has ended either way; a download still running
		// skips the rest.
		if (value.wwwRequest == null)
		{
			// A plain bundle also has to contain a readable index, or it counts as failed.
			if (flag && !(value is SceneBundleEntry) && !(value is DlcBundleEntry))
			{
				string[] bundleContent = GetBundleContent(value.bundleName, true, false);
				if (bundleContent == null)
				{
					Logger.Log(LogCat.STREAMING, "AssetBundleManager: could not download asset " + value.bundleName + ", version=" + value.version + ": empty bundle (download may failed)", null);
					flag = false;
				}
			}
			// DLC entries report success or failure to the DlcManager.
			if (value is DlcBundleEntry)
			{
				State.GetInstance<DlcManager>().SetLoadedDlc((!flag) ? DlcManager.LoadState.Failed : DlcManager.LoadState.Loaded, value.bundleName);
			}
			if (flag)
			{
				value.bundleState = BundleState.Loaded;
				double num4 = Logger.GetTime() - value.downloadStartTime;
				Logger.Log(LogCat.STREAMING, "assetbundle " + value.bundleName + " downloaded in " + num4.ToString("0.00") + "s from " + downloadUrl, null);
			}
			else
			{
				MarkForDeletion(value, finished);
			}
		}
	}

	/// <summary>
	/// Counts consecutive updates in which no entry waits on requests. On the third such update and
	/// on each one after it, one post-loading action runs, in queue order. Example: the first two
	/// idle updates return early, and the third runs the first action. Any pending request resets
	/// the count.
	/// </summary>
	private void CountAdditionalUpdates()
	{
		bool flag2 = true;
		foreach (BundleEntry value2 in _assetBundles.Values)
		{
			if (value2.pendingRequests.Count > 0)
			{
				flag2 = false;
			}
		}
		if (flag2)
		{
			_additionalUpdatesWithoutLoading++;
		}
		else
		{
			_additionalUpdatesWithoutLoading = 0;
		}
		if (_additionalUpdatesWithoutLoading <= 2)
		{
			return;
		}
		DeferredAction postLoadingEntry = _postLoadingEntries.FirstOrDefault(_e => !_e.isDispatched);
		if (postLoadingEntry != null)
		{
			double num5 = Logger.GetTime();
			Logger.Log(LogCat.STREAMING, "starting postloading action for State " + postLoadingEntry.owner, null);
			postLoadingEntry.isDispatched = true;
			bool flag3 = postLoadingEntry.postLoadingAction();
			Logger.Log(LogCat.STREAMING, "finished postloading action for State " + postLoadingEntry.owner + " in " + (Logger.GetTime() - num5).ToString("0.00") + "s", null);
			if (flag3)
			{
				postLoadingEntry.readyHandler();
			}
			else
			{
				postLoadingEntry.cancelHandler();
			}
			_postLoadingEntries.RemoveAt(0);
		}
		// All is also true for an empty queue, so a round with no actions ends here too. The
		// manager goes idle, statistics restart from now, and a SceneResetRequest is broadcast.
		if (_postLoadingEntries.All(_e => _e.isDispatched))
		{
			_allLoaded = true;
			_postLoadingEntries.Clear();
			_timeLastLoadingFinished = (float)Logger.GetTime();
			ControlNode.BroadcastAll(new Signals.SceneResetRequest(), true);
			_completedSceneBundles = 0;
		}
	}

	/// <summary>
	/// Handles the undispatched requests of a Loaded entry. Handlers go into ready, to run after
	/// UpdateOrdered's loops, and names to drop go into events.
	/// </summary>
	private void ExecuteRequest(BundleEntry assetRequest, List<Action> ready, List<string> events)
	{
		if (assetRequest.bundleState != BundleState.Loaded)
		{
			return;
		}
		foreach (PendingRequest entry in assetRequest.pendingRequests)
		{
			if (entry.isDispatched)
			{
				continue;
			}
			// In the editor or with simulated delays, a bundle listed in ForcedFinishedBundles has
			// its requests cancelled instead of served.
			if (UnityEngine.Application.isEditor || Logger.IsFeatureEnabled(RuntimeFlags.FeatureToggles.SimulateLoadDelay))
			{
				string[] forcedFinishedBundles = Logger.ForcedFinishedBundles;
				if (forcedFinishedBundles != null && forcedFinishedBundles.Contains(assetRequest.bundleName))
				{
					ready.Add(entry.cancelHandler);
					entry.isDispatched = true;
					continue;
				}
			}
			// With offline DLCs the request is treated as ready right away, and the DLC state is
			// recorded as Loaded.
			if (!DlcManager.UseOnlineDlcs && assetRequest is DlcBundleEntry)
			{
				Logger.LogDebug(LogCat.DLC, GetType().FullName + "::ExecuteRequest() instantly triggered assetRequest.ReadyHandler() for using offline DLC rightfully: '" + assetRequest.bundleName + "'");
				State.GetInstance<DlcManager>().SetLoadedDlc(DlcManager.LoadState.Loaded, assetRequest.bundleName);
				ready.Add(entry.readyHandler);
				entry.isDispatched = true;
				continue;
			}
			// Non-scene requests are ready as soon as the bundle is loaded.
			SceneEntry sceneEntry = entry as SceneEntry;
			if (sceneEntry == null)
			{
				ready.Add(entry.readyHandler);
				entry.isDispatched = true;
			}
			else if (!sceneEntry.isLoadStarted)
			{
				// An additive scene waits while a non-additive one is pending, so it loads after
				// it.
				if (sceneEntry.isAdditive && _sceneLoading)
				{
					continue;
				}
				sceneEntry.loadStartTime = Logger.GetTime();
				if (assetRequest.isLocal && !UnityEngine.Application.isEditor)
				{
					// Outside the editor, a local scene loads under its precached name: the
					// resource id plus the suffix.
					sceneEntry.levelName = sceneEntry.sceneImport.GetResourceId() + "__PRECACHED__";
				}
				else
				{
					sceneEntry.levelName = sceneEntry.sceneImport.GetResourceId();
				}
				// Loads blocking when sync loading is on. Otherwise it loads async only if a scene
				// slot is free, and is retried next update if not.
				if (RuntimeFlags.PathUtility.UseSyncLoading())
				{
					BeginSceneFromAssetDatabase(sceneEntry);
				}
				else if (_maxConcurrentScenesLoading > 0)
				{
					BeginSceneAsyncLoad(sceneEntry, ready);
				}
			}
			else if (sceneEntry.loadOperation != null && sceneEntry.loadOperation.isDone)
			{
				FinalizeLoadScene(sceneEntry);
				ready.Add(sceneEntry.readyHandler);
			}
		}
		// Drops dispatched requests. A scene bundle with none left is unloaded and removed, while
		// other bundles stay loaded for LoadAsset.
		assetRequest.pendingRequests.RemoveAll(_e => _e.isDispatched);
		if (assetRequest.pendingRequests.Count == 0 && assetRequest is SceneBundleEntry)
		{
			UnloadScene(assetRequest.loadedBundle);
			assetRequest.loadedBundle = null;
			events.Add(assetRequest.bundleName);
			_completedSceneBundles++;
		}
	}

	/// <summary>
	/// Loads an asset from a DLC bundle. The second '/'-separated segment of the path is the DLC
	/// id, as in 'X/Pack/a.png' giving 'Pack'. The full path must appear in that DLC's ToC.
	/// </summary>
	internal Object LoadDlcAsset(string assetPath)
	{
		if (!DlcManager.Ready)
		{
			return null;
		}
		string[] dlcIdAndResourcePath = assetPath.Split(new char[1]
		{
			'/'
		});
		string _dlcId = dlcIdAndResourcePath[1];
		OneBundleBuildSetup.XmlWrapper xmlWrapper = DlcManager.AvailableDlcs[_dlcId];
		string[] toC = xmlWrapper.ToC;
		if (toC != null && toC.Contains(assetPath))
		{
			BundleEntry assetBundleEntry = _assetBundles.Values.FirstOrDefault(_e => _e.bundleName.Equals(_dlcId));
			// An offline DLC, or one not requested yet, has no loaded bundle to load from.
			if (assetBundleEntry != null && assetBundleEntry.loadedBundle != null)
			{
				return assetBundleEntry.loadedBundle.Load(assetPath);
			}
		}
		return null;
	}

	public static bool ContainsPrefix(string[] names, string prefix)
	{
		return names.Any(_s => _s.StartsWith(prefix));
	}

	/// <summary>
	/// Lookup order: a DLC path goes to its DLC bundle, and AssetDatabase mode loads the project
	/// file. Otherwise it tries Resources by the path without extension, then any loaded bundle
	/// holding the prefixed key, then the AssetDatabase in the editor, then the precached folder in
	/// Resources. Example for 'Textures/Sky.png': 'Textures/Sky', then key
	/// '__BUNDLED_ASSET__/Textures/Sky.png', then '__PRECACHED_BUNDLES__/Textures/Sky'.
	/// </summary>
	private Object LoadAsset(string assetPath)
	{
		if (DlcManager.IsDlcPath(assetPath))
		{
			return LoadDlcAsset(assetPath);
		}
		if (UseAssetDatabase)
		{
			return LoadAssetFromAssetDatabase("Assets/" + assetPath);
		}
		string text = assetPath;
		int num = assetPath.LastIndexOf('.');
		// A dot at index 0 is not treated as an extension.
		if (num > 0)
		{
			text = assetPath.Remove(num);
		}
		string key = "__BUNDLED_ASSET__/" + assetPath;
		Object @object = Resources.Load(text);
		if (@object != null)
		{
			return @object;
		}
		BundleEntry assetBundleEntry = _assetBundles.Values.Where(_b => _b.loadedBundle != null && _b.loadedBundle.Contains(key)).FirstOrDefault();
		if (assetBundleEntry != null)
		{
			return assetBundleEntry.loadedBundle.Load(key);
		}
		if (UnityEngine.Application.isEditor)
		{
			return LoadAssetFromAssetDatabase("Assets/" + assetPath);
		}
		string path = "Assets/Resources/__PRECACHED_BUNDLES__/" + text;
		path = path.Replace("Assets/Resources/", string.Empty);
		return Resources.Load(path);
	}

	/// <summary>
	/// Names for AssetDatabase mode. The bundle must be imported by the current package, as a
	/// bundle or a DLC bundle. Asset bundles list the files of their directories; other kinds
	/// return an empty array.
	/// </summary>
	private string[] GetBundleAssetNamesFromAssetDatabase(string name, bool verbose = true)
	{
		XmlAppPackage bsPackages = State.GetInstance<ApplicationArguments>().Package;
		if (bsPackages == null)
		{
			Logger.LogError(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + name + "'): package is null", null);
			return null;
		}
		if (bsPackages.Bundles == null)
		{
			Logger.LogError(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + name + "'): no bundles defined for package " + bsPackages.TemplateId, null);
			return null;
		}
		bool flag = bsPackages.Bundles.Any((XmlAppBundleImport _s) => _s.Id.Equals(name)) || bsPackages.DlcBundles.Any((XmlAppDlcBundleImport _s) => _s.Id.Equals(name));
		if (!flag)
		{
			if (verbose)
			{
				Logger.LogError(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + name + "'): bundle not defined for package " + bsPackages.TemplateId, null);
			}
			return null;
		}
		XmlAppBundle bundle = AppConfigStore.GetSection<XmlAppSectionBundles>().GetBundle(Logger.GetBuildTarget(), name);
		if (bundle is XmlAppAssetBundle)
		{
			return GetAssetBundleAssetNamesFromAssetDatabase(bundle as XmlAppAssetBundle, name, verbose).ToArray();
		}
		if (bundle is XmlAppDlcBundle)
		{
			return new string[0];
		}
		return new string[0];
	}

	/// <summary>
	/// Collects project paths under each configured directory, skips .meta files and strips the
	/// leading 'Assets/', so 'Assets/Ui/Icon.png' becomes 'Ui/Icon.png'. Returns null when the
	/// config entry is not an asset bundle.
	/// </summary>
	private List<string> GetAssetBundleAssetNamesFromAssetDatabase(XmlAppAssetBundle bundle, string name, bool verbose)
	{
		if (bundle == null)
		{
			if (verbose)
			{
				Logger.LogError(LogCat.STREAMING, "bundle " + name + " is not an asset bundle", null);
			}
			return null;
		}
		List<string> list = new List<string>();
		foreach (XmlAppAssetBundleDirectory directory in bundle.Directories)
		{
			string prefix2 = "Assets/";
			List<string> list2 = list;
			IEnumerable<string> source = Logger.GetAssetPaths(prefix2 + directory.Directory, directory.NoSubdirectories);
			list2.AddRange(from _path in source.Where(_path => !_path.EndsWith(".meta"))
			select _path.Substring(prefix2.Length));
		}
		return list;
	}

	/// <summary>
	/// Builds the bundle URL when no update manager supplies one. In the web player, the base is
	/// the page URL without its query and last segment, and bundles sit in '../' plus the
	/// template's '.Bundles' folder. Elsewhere, the base is the data path as a file URL, and the
	/// folder comes from the bundlepath argument or two levels up (three on Metro). The file is the
	/// bundle name plus '.unity3d'. cacheSize is always 10485760, and callers store it in
	/// sizeBytes.
	/// </summary>
	private void MakeWebplayerPath(string bundleName, out string path, out int cacheSize)
	{
		string text = "file://" + UnityEngine.Application.dataPath;
		if (UnityEngine.Application.isWebPlayer)
		{
			text = UnityEngine.Application.absoluteURL;
			int num = text.IndexOf('?');
			if (num > 0)
			{
				text = text.Remove(num);
			}
			num = text.LastIndexOf('/');
			if (num < 0)
			{
				Logger.Assert("could not parse Application.absoluteURL");
				text = string.Empty;
			}
			else
			{
				text = text.Remove(num);
			}
		}
		string text2 = State.GetInstance<ApplicationArguments>().PackageTemplateId + ".Bundles";
		string text3;
		if (UnityEngine.Application.isWebPlayer)
		{
			text3 = "../" + text2;
		}
		else
		{
			text3 = Logger.GetCommandLineArgument("bundlepath");
			if (string.IsNullOrEmpty(text3))
			{
				text3 = ((!Logger.IsMetro()) ? ("../../" + text2) : ("../../../" + text2));
			}
		}
		cacheSize = 10485760;
		text = text + "/" + text3;
		path = text + "/" + bundleName + ".unity3d";
	}

	/// <summary>
	/// In the editor it reads the package template's deploy type; in a player it reads the
	/// precached bundle list.
	/// </summary>
	private bool ExistsInPrecachedBundles(string bundle)
	{
		if (UnityEngine.Application.isEditor)
		{
			XmlAppSectionPackages instance = AppConfigStore.GetSection<XmlAppSectionPackages>();
			XmlAppPackage packageTemplate = instance.GetPackageTemplate(Logger.GetBuildTarget(), State.GetInstance<ApplicationArguments>().PackageTemplateId);
			return packageTemplate.Bundles.Any((XmlAppBundleImport _b) => _b.Id.Equals(bundle) && _b.GetDeployType(Logger.GetBuildTarget()) == XmlAppBundleImport.DeployType.PRECACHED);
		}
		if (PrecachedBundles == null || !PrecachedBundles.AssetBundles.Contains(bundle))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Finds the first configured scene bundle that the package imports, that supports the build
	/// target and that contains the scene. The out value is null when there is none.
	/// </summary>
	private bool GetSceneBundle(string scene, out XmlAppSceneBundle sceneBundle)
	{
		sceneBundle = null;
		XmlAppPackage bsPackages = State.GetInstance<ApplicationArguments>().Package;
		if (bsPackages == null)
		{
			Logger.LogWarning(LogCat.STREAMING, "GetSceneBundle: package " + State.GetInstance<ApplicationArguments>().PackageTemplateId + " not configured", null);
			return false;
		}
		XmlAppSectionBundles instance = AppConfigStore.GetSection<XmlAppSectionBundles>();
		sceneBundle = (from _b in instance.Bundles.OfType<XmlAppSceneBundle>()
		from _i in bsPackages.Bundles
		where _b.Id.Equals(_i.Id) && _b.IsPlatformSupported(Logger.GetBuildTarget()) && _b.Scenes.Any((XmlAppSceneImport _is) => _is.GetSceneId().Equals(scene))
		select _b).FirstOrDefault();
		return sceneBundle != null;
	}

	/// <summary>
	/// True only if every scene of the bundle is in the precached scene list.
	/// </summary>
	private bool SceneBundleInPrecachedBundles(XmlAppSceneBundle bundle)
	{
		if (PrecachedBundles == null || PrecachedBundles.Scenes == null)
		{
			return false;
		}
		return bundle.Scenes.All(_is => PrecachedBundles.Scenes.Any(_ps => _ps.GetSceneId().Equals(_is.GetSceneId())));
	}

	/// <summary>
	/// A file mapping wins if its source loads. Otherwise it falls back to the path itself, with a
	/// warning when a mapping existed.
	/// </summary>
	private Object LoadAssetFromAssetDatabase(string path)
	{
		string text = ResolveFileMapping(path, false);
		if (text != null)
		{
			Object @object = RuntimeFlags.PathUtility.LoadFromResources(text);
			if (@object != null)
			{
				return @object;
			}
			Logger.LogWarning(LogCat.STREAMING, "asset '" + path + "': file mapping source " + text + " could not be found", null);
		}
		return RuntimeFlags.PathUtility.LoadFromResources(path);
	}

	/// <summary>
	/// Completes a blocking load; it is called later through Timer.Delay.
	/// </summary>
	private void CompleteSceneLoad(SceneEntry sceneEntry)
	{
		FinalizeLoadScene(sceneEntry);
		sceneEntry.readyHandler();
	}

	/// <summary>
	/// A new entry is added only if its source can be determined; otherwise the request is
	/// cancelled at once. Repeated requests share one entry and refresh requestTime.
	/// </summary>
	private void AddBundleRequest(string name, PendingRequest info)
	{
		_allLoaded = false;
		BundleEntry value;
		if (!_assetBundles.TryGetValue(name, out value))
		{
			value = new BundleEntry(name);
			if (GetIndirectInformation(value))
			{
				_assetBundles.Add(name, value);
			}
			else
			{
				info.cancelHandler();
				return;
			}
		}
		value.requestTime = Logger.GetTime();
		value.pendingRequests.Add(info);
	}

	/// <summary>
	/// As AddBundleRequest, but creates a DlcBundleEntry.
	/// </summary>
	private void AddDlcRequest(string name, PendingRequest info)
	{
		_allLoaded = false;
		BundleEntry value;
		if (!_assetBundles.TryGetValue(name, out value))
		{
			value = new DlcBundleEntry(name);
			if (GetIndirectInformation(value))
			{
				_assetBundles.Add(name, value);
			}
			else
			{
				info.cancelHandler();
				return;
			}
		}
		value.requestTime = Logger.GetTime();
		value.pendingRequests.Add(info);
	}

	/// <summary>
	/// As AddBundleRequest, but creates a SceneBundleEntry keyed by the scene bundle Id.
	/// </summary>
	private void AddSceneRequest(XmlAppSceneBundle sceneBundle, SceneEntry sceneInfo)
	{
		_allLoaded = false;
		BundleEntry value;
		if (!_assetBundles.TryGetValue(sceneBundle.Id, out value))
		{
			value = new SceneBundleEntry(sceneBundle);
			if (GetIndirectInformation(value))
			{
				_assetBundles.Add(sceneBundle.Id, value);
			}
			else
			{
				sceneInfo.cancelHandler();
				return;
			}
		}
		value.requestTime = Logger.GetTime();
		value.pendingRequests.Add(sceneInfo);
	}

	/// <summary>
	/// Remote entries outside the web player also learn whether Unity's cache already holds their
	/// url and version.
	/// </summary>
	private bool GetIndirectInformation(BundleEntry bundleEntry)
	{
		if (!CollectInformationForAssetLoading(bundleEntry))
		{
			return false;
		}
		if (!bundleEntry.isLocal && IsNotWebPlayer())
		{
			bundleEntry.isCachedVersion = UnityEngine.Caching.IsVersionCached(bundleEntry.url, bundleEntry.version);
		}
		return true;
	}

	private bool PrepareDlcBundle(DlcBundleEntry dlcInfo)
	{
		// A DLC the manager does not offer (not ready, or not in the version file) is refused.
		if (!DlcManager.Ready || !DlcManager.AvailableDlcs.ContainsKey(dlcInfo.bundleName))
		{
			Logger.Log(LogCat.DLC, "Can't request DLC bundle " + dlcInfo.bundleName + ", DlcManager is not ready or does not offer it", null);
			return false;
		}
		// Online DLCs download from their URL without a version. Offline ones are local and become
		// ready without a loaded bundle.
		if (DlcManager.UseOnlineDlcs)
		{
			dlcInfo.url = DlcManager.AvailableDlcs[dlcInfo.bundleName].BundleUrl;
			dlcInfo.version = -1;
		}
		else
		{
			dlcInfo.isLocal = true;
		}
		return true;
	}

	/// <summary>
	/// Decides isLocal, url, version and sizeBytes for an entry. A false result means the bundle
	/// can't be loaded, and the request is cancelled.
	/// </summary>
	private bool CollectInformationForAssetLoading(BundleEntry bundleEntry)
	{
		DlcBundleEntry dlcBundleEntry = bundleEntry as DlcBundleEntry;
		if (dlcBundleEntry != null)
		{
			return PrepareDlcBundle(dlcBundleEntry);
		}
		if (UseAssetDatabase)
		{
			bundleEntry.isLocal = true;
			return true;
		}
		bool updateManagerEnabled = Logger.GetFileSystemConfig().GsEnableUpdateManager;
		SceneBundleEntry sceneBundleEntry = bundleEntry as SceneBundleEntry;
		if (sceneBundleEntry != null)
		{
			// A precached scene bundle stays local unless the update manager offers a newer
			// version. With main bundle version 5, a reported 7 is downloaded, while a reported 5
			// or no info stays local.
			if (SceneBundleInPrecachedBundles(sceneBundleEntry.sceneBundle))
			{
				if (updateManagerEnabled)
				{
					UpdateManager instance = State.GetInstance<UpdateManager>();
					bool flag = instance.GetBundleInfo(bundleEntry.bundleName, out bundleEntry.url, out bundleEntry.version, out bundleEntry.sizeBytes);
					bundleEntry.isLocal = !flag || 0 > bundleEntry.version || bundleEntry.version <= State.GetInstance<ApplicationArguments>().BuildInfo.MainBundleVersion;
				}
				else
				{
					bundleEntry.isLocal = true;
				}
				return true;
			}
			// A scene bundle that is not precached needs update manager info. In the editor a
			// missing entry falls back to local; in a player it fails.
			if (updateManagerEnabled)
			{
				UpdateManager instance2 = State.GetInstance<UpdateManager>();
				bool bundleInfo = instance2.GetBundleInfo(bundleEntry.bundleName, out bundleEntry.url, out bundleEntry.version, out bundleEntry.sizeBytes);
				if (!bundleInfo)
				{
					if (UnityEngine.Application.isEditor)
					{
						bundleEntry.isLocal = true;
					}
					else
					{
						Logger.LogError(LogCat.STREAMING, "ondemand scene bundle " + bundleEntry.bundleName + " could not be loaded, UpdateManager.GetBundleInfo failed", null);
						return false;
					}
				}
			}
			else
			{
				MakeWebplayerPath(bundleEntry.bundleName, out bundleEntry.url, out bundleEntry.sizeBytes);
			}
			return true;
		}
		if (updateManagerEnabled)
		{
			UpdateManager instance3 = State.GetInstance<UpdateManager>();
			bool bundleInfo2 = instance3.GetBundleInfo(bundleEntry.bundleName, out bundleEntry.url, out bundleEntry.version, out bundleEntry.sizeBytes);
			int mainBundleVersion = State.GetInstance<ApplicationArguments>().BuildInfo.MainBundleVersion;
			// An asset bundle not newer than the main bundle, or unknown to the update manager,
			// uses the precached copy at the main version if one exists; it fails if there is
			// neither info nor a copy. A remote version that is older or equal and has no copy is
			// still downloaded, except in the editor, where it is treated as local.
			if (!bundleInfo2 || bundleEntry.version <= mainBundleVersion)
			{
				if (ExistsInPrecachedBundles(bundleEntry.bundleName))
				{
					bundleEntry.version = mainBundleVersion;
					bundleEntry.isLocal = true;
				}
				else if (!bundleInfo2)
				{
					Logger.LogError(LogCat.STREAMING, "ondemand asset bundle " + bundleEntry.bundleName + " could not be loaded, UpdateManager.GetBundleInfo failed", null);
					return false;
				}
				if (UnityEngine.Application.isEditor)
				{
					bundleEntry.isLocal = true;
				}
			}
		}
		else
		{
			// Without an update manager the bundle is either precached and local, or fetched
			// unversioned from the derived path.
			bundleEntry.version = -1;
			if (ExistsInPrecachedBundles(bundleEntry.bundleName))
			{
				bundleEntry.isLocal = true;
			}
			else
			{
				MakeWebplayerPath(bundleEntry.bundleName, out bundleEntry.url, out bundleEntry.sizeBytes);
			}
		}
		return true;
	}

	/// <summary>
	/// Frees the scene slot, clears the pending flag for non-additive loads, and marks the request
	/// dispatched so ExecuteRequest drops it.
	/// </summary>
	private void FinalizeLoadScene(SceneEntry sceneRequest)
	{
		if (!sceneRequest.isAdditive)
		{
			_sceneLoading = false;
		}
		CurrentlyLoadedScene = null;
		_maxConcurrentScenesLoading++;
		double num = Logger.GetTime() - sceneRequest.loadStartTime;
		Logger.Log(LogCat.STREAMING, "scene " + sceneRequest.sceneImport.GetResourceId() + " loaded in " + num.ToString("0.000") + "s", null);
		sceneRequest.isDispatched = true;
	}

	/// <summary>
	/// A null operation cancels the request at once. Otherwise the request holds a scene slot until
	/// FinalizeLoadScene.
	/// </summary>
	private void BeginSceneAsyncLoad(SceneEntry sceneEntry, List<Action> ready)
	{
		CurrentlyLoadedScene = sceneEntry.sceneImport;
		sceneEntry.loadOperation = ((!sceneEntry.isAdditive) ? UnityEngine.Application.LoadLevelAsync(sceneEntry.levelName) : UnityEngine.Application.LoadLevelAdditiveAsync(sceneEntry.levelName));
		if (sceneEntry.loadOperation == null)
		{
			CurrentlyLoadedScene = null;
			sceneEntry.isDispatched = true;
			Logger.Log(LogCat.STREAMING, "Application.LoadLevel[Additive]Async failed", null);
			ready.Add(sceneEntry.cancelHandler);
			if (!sceneEntry.isAdditive)
			{
				_sceneLoading = false;
			}
		}
		else
		{
			sceneEntry.isLoadStarted = true;
			_maxConcurrentScenesLoading--;
			Logger.Log(LogCat.STREAMING, "starting async loading of scene '" + sceneEntry.levelName + "'", null);
		}
	}

	/// <summary>
	/// Unversioned entries and web player builds use a plain WWW; the others go through Unity's
	/// versioned cache with LoadFromCacheOrDownload.
	/// </summary>
	private bool BeginDownload(BundleEntry value)
	{
		value.downloadStartTime = Logger.GetTime();
		value.bundleState = BundleState.Downloading;
		if (value.isLocal)
		{
			Logger.Log(LogCat.STREAMING, "starting to pseudo-download " + value.bundleName, null);
		}
		else
		{
			Logger.Log(LogCat.STREAMING, "starting to download " + value.url + ", version=" + value.version, null);
			if (value.version < 0 || !IsNotWebPlayer())
			{
				value.wwwRequest = new WWW(value.url);
			}
			else
			{
				value.wwwRequest = WWW.LoadFromCacheOrDownload(value.url, value.version);
			}
		}
		return true;
	}

	/// <summary>
	/// Free download slots are the smaller of MAX_CONCURRENT_BUNDLES and
	/// _maxConcurrentScenesLoading, minus running downloads. Example: with nothing downloading and
	/// a free scene slot the result is 1, so one Pending entry starts. During an async scene load
	/// the slot count is 0, and nothing starts.
	/// </summary>
	private List<BundleEntry> BeginLoading(List<string> finished)
	{
		List<BundleEntry> list = _assetBundles.Values.Where(_v => _v.bundleState == BundleState.Downloading).ToList();
		int num = (MAX_CONCURRENT_BUNDLES < _maxConcurrentScenesLoading) ? MAX_CONCURRENT_BUNDLES : _maxConcurrentScenesLoading;
		int num2 = Math.Max(0, num - list.Count());
		if (num2 > 0)
		{
			BundleEntry[] source = (from _v in _assetBundles.Values
			where _v.bundleState == BundleState.Pending
			select _v).Take(num2).ToArray();
			foreach (BundleEntry item in source)
			{
				if (BeginDownload(item))
				{
					list.Add(item);
					continue;
				}
				foreach (PendingRequest entry in item.pendingRequests.ToArray())
				{
					SceneEntry sceneEntry = entry as SceneEntry;
					if (sceneEntry != null && !sceneEntry.isAdditive)
					{
						_sceneLoading = false;
					}
					entry.cancelHandler();
				}
				item.pendingRequests.Clear();
				finished.Add(item.bundleName);
			}
		}
		return list;
	}

	/// <summary>
	/// Application.LoadLevel takes effect at the end of the frame, so completion is reported later
	/// through Timer.Delay instead of right away.
	/// </summary>
	private void BeginSceneFromAssetDatabase(SceneEntry sceneRequest)
	{
		sceneRequest.isLoadStarted = true;
		double highResTimer = Logger.GetTime();
		CurrentlyLoadedScene = sceneRequest.sceneImport;
		if (sceneRequest.isAdditive)
		{
			UnityEngine.Application.LoadLevelAdditive(sceneRequest.levelName);
		}
		else
		{
			UnityEngine.Application.LoadLevel(sceneRequest.levelName);
		}
		double num = Logger.GetTime() - highResTimer;
		Logger.Log(LogCat.STREAMING, "State '" + sceneRequest.owner + "' requested scene '" + sceneRequest.levelName + "', loaded from AssetDatabase or Assets/Resources (blocking) in " + num.ToString("0.000") + "s", null);
		Timer.Delay(delegate
		{
			CompleteSceneLoad(sceneRequest);
		}, 1);
	}

	/// <summary>
	/// In the editor, Unload(true) also destroys the loaded objects; in a player only the bundle
	/// data is released. Outside mobile the unload waits for Timer.Delay.
	/// </summary>
	private void UnloadScene(AssetBundle bundle)
	{
		if (bundle != null)
		{
			Action call = delegate
			{
				bundle.Unload(UnityEngine.Application.isEditor);
			};
			if (IsNotMobile())
			{
				Timer.Delay(call, 1);
				return;
			}
			call();
		}
	}

	/// <summary>
	/// Refuses while any request is undispatched. Otherwise it unloads the bundle (with its objects
	/// in the editor), reports a DLC as Unloaded and forgets the entry.
	/// </summary>
	private void UnloadBundle(BundleEntry bundle)
	{
		if (bundle.pendingRequests.Count != 0)
		{
			if (!bundle.pendingRequests.All(_e => _e.isDispatched))
			{
				Logger.LogError(LogCat.STREAMING, "UnloadBundle(" + bundle.bundleName + "): asset bundle still loading", null);
				return;
			}
		}
		if (bundle.loadedBundle != null)
		{
			bundle.loadedBundle.Unload(UnityEngine.Application.isEditor);
		}
		if (bundle is DlcBundleEntry)
		{
			State.GetInstance<DlcManager>().SetLoadedDlc(DlcManager.LoadState.Unloaded, bundle.bundleName);
		}
		_assetBundles.Remove(bundle.bundleName);
	}

	private void RemoveRequest(string bundleName)
	{
		_assetBundles.Remove(bundleName);
	}
}
