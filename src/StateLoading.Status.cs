/// <summary>More of StateLoading: what the callers ask about the loading in progress.</summary>
public partial class StateLoading
{
	/// <summary>True while bundles are being downloaded (fewer bytes loaded than requested).</summary>
	public bool IsDownloading()
	{
		int loadedBytes;
		int totalBytes;
		int loadedBundles;
		int totalBundles;
		ar<AssetBundleManager>().GetLoadingStatistics(out loadedBytes, out totalBytes, out loadedBundles, out totalBundles);
		return totalBytes > 0 && loadedBytes < totalBytes;
	}

	/// <summary>True when the last loading failed (a load error report arrived, e.g. the server did not answer in time).</summary>
	public bool OnlineCheckTimeout()
	{
		return LoadingFailed;
	}
}
