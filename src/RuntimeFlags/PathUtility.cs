using System.Linq;
using System.Net.NetworkInformation;
using Client;
using UnityEngine;

namespace RuntimeFlags
{
	public static class PathUtility
	{
		private const string ResourcesPrefix = "Assets/Resources/";

		/// <summary>
		/// Loads an asset by its project path, e.g. "Assets/Resources/Ads/banner.png", through
		/// Resources (the prefix and extension are dropped).
		/// </summary>
		public static Object LoadFromResources(string path)
		{
			string resourcePath = path.StartsWith(ResourcesPrefix) ? path.Substring(ResourcesPrefix.Length) : path;
			int dot = resourcePath.LastIndexOf('.');
			if (dot > resourcePath.LastIndexOf('/'))
			{
				resourcePath = resourcePath.Remove(dot);
			}
			return Resources.Load(resourcePath);
		}

		public static Texture2D A(string path)
		{
			return PathUtility.LoadFromResources(path) as Texture2D;
		}

		/// <summary>
		/// Only the editor loads scenes synchronously from the asset database.
		/// </summary>
		public static bool UseSyncLoading()
		{
			return Application.isEditor;
		}

		/// <summary>
		/// Built players load assets through the asset bundle manager; the editor loads them by
		/// path.
		/// </summary>
		public static bool a()
		{
			return !Application.isEditor;
		}

		/// <summary>
		/// Asks the device to vibrate (a call to the native tools plugin host).
		/// </summary>
		public static void Vibrate()
		{
			PluginManager.Send("NativeToolsPlugin", "vibrate");
		}

		/// <summary>
		/// The hardware addresses of the network adapters, e.g. "00155D0A1B2C".
		/// </summary>
		public static string[] b()
		{
			return NetworkInterface.GetAllNetworkInterfaces()
				.Where(adapter => adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.Select(adapter => adapter.GetPhysicalAddress().ToString())
				.Where(address => address.Length > 0)
				.ToArray();
		}
	}
}
