using System.Collections.Generic;
using System.Linq;

public partial class AssetBundleManager
{
	/// <summary>
	/// Cancels the loading in progress (the loading screen's cancel button): every bundle not loaded
	/// yet stops and its requests' cancel handlers run, then the post-loading actions still waiting
	/// are cancelled.
	/// </summary>
	public void CancelDownloads()
	{
		List<string> cancelled = new List<string>();
		foreach (BundleEntry entry in _assetBundles.Values.Where(e => e.bundleState != BundleState.Loaded).ToList())
		{
			entry.wwwRequest = null;
			MarkForDeletion(entry, cancelled);
		}
		cancelled.ForEach(RemoveRequest);
		foreach (DeferredAction action in _postLoadingEntries.Where(e => !e.isDispatched).ToList())
		{
			_postLoadingEntries.Remove(action);
			action.cancelHandler();
		}
	}

	public new void at() { CancelDownloads(); }
}
