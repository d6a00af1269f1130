// Stand-in for the Unity engine: the cache of downloaded asset bundles (kept for the run).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Caching
	{
		internal static readonly HashSet<string> cached = new HashSet<string>();

		public static bool IsVersionCached(string url, int version)
		{
			return cached.Contains(url + "#" + version);
		}
	}
}
