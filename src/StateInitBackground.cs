/// <summary>The download progress text the loading screens show.</summary>
public static class StateInitBackground
{
	/// <summary>Loaded and total bytes in megabytes, e.g. "1.5 / 4.0 MB".</summary>
	public static string FormatDownloadProgress(int loadedBytes, int totalBytes)
	{
		const float megabyte = 1024f * 1024f;
		return (loadedBytes / megabyte).ToString("0.0") + " / " + (totalBytes / megabyte).ToString("0.0") + " MB";
	}

	public static string a(int loadedBytes, int totalBytes) { return FormatDownloadProgress(loadedBytes, totalBytes); }
}
