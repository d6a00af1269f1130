// Stand-in for the Unity engine: facts about the machine, read from the running .NET host.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel
		{
			get { return RuntimeInformation.OSArchitecture + " PC"; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static DeviceType deviceType
		{
			get { return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer ? DeviceType.Handheld : DeviceType.Desktop; }
		}

		// A stable id for this machine and user (a hash of both names).
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		public static string processorType
		{
			get { return RuntimeInformation.ProcessArchitecture.ToString(); }
		}

		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		// There is no graphics device: these describe the stand-in's renderer, which draws nothing.
		public static int graphicsDeviceID
		{
			get { return 0; }
		}

		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static string graphicsDeviceVendor
		{
			get { return "none"; }
		}

		public static int graphicsDeviceVendorID
		{
			get { return 0; }
		}

		public static string graphicsDeviceVersion
		{
			get { return "NULL 1.0 [1.0]"; }
		}

		public static int graphicsMemorySize
		{
			get { return 0; }
		}

		public static int graphicsShaderLevel
		{
			get { return 30; }
		}

		public static bool supportsImageEffects
		{
			get { return true; }
		}

		public static bool supportsRenderTextures
		{
			get { return true; }
		}

		public static bool supportsShadows
		{
			get { return true; }
		}
	}

	// Stand-in for the Unity engine: the kind of device the player runs on.
	public enum DeviceType
	{
		Unknown,
		Handheld,
		Console,
		Desktop
	}
}
