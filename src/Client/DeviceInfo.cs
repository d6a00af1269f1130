/*
 * Builds a description string and an id for the running device. The constructor first gathers the
 * description through CollectInfo. CollectInfo takes the model, CPU details and maximum CPU
 * frequency from the static helpers and the rest from Unity's SystemInfo, joins them as key=value
 * pairs after a "U1" prefix and Base64-encodes the UTF-8 bytes. The id is then made by passing a
 * value to RuntimeFlags.ByteHasher.A: SystemInfo.deviceUniqueIdentifier on Android and iPhone, and
 * the whole description on every other platform. The CPU helpers read Android-only paths and
 * elsewhere fall back to SystemInfo values or empty strings.
 */
using System;
using System.Text;
using UnityEngine;

namespace Client
{
	public class DeviceInfo
	{
		private string info;

		private string id;

		public DeviceInfo()
		{
			// The description must be set before the id, because the branch for other platforms
			// derives the id from GetInfo().
			this.SetInfo(this.CollectInfo());
			RuntimePlatform platform = Application.platform;
			if (platform != RuntimePlatform.Android)
			{
				if (platform != RuntimePlatform.IPhonePlayer)
				{
					// Here the id depends on the whole encoded description, so it changes whenever
					// any collected hardware or OS value changes.
					this.SetId(RuntimeFlags.ByteHasher.A(this.GetInfo()));
				}
				else
				{
					this.SetId(RuntimeFlags.ByteHasher.A(SystemInfo.deviceUniqueIdentifier));
				}
			}
			else
			{
				this.SetId(RuntimeFlags.ByteHasher.A(SystemInfo.deviceUniqueIdentifier));
			}
		}

		public string GetId()
		{
			return this.id;
		}

		private void SetId(string value)
		{
			this.id = value;
		}

		public string GetInfo()
		{
			return this.info;
		}

		private void SetInfo(string value)
		{
			this.info = value;
		}

		public static string GetCpuInfo()
		{
			// Off Android, and on Android when Logger.g gives null, this SystemInfo value is
			// returned unchanged.
			string processorType = SystemInfo.processorType;
			if (Application.platform == RuntimePlatform.Android)
			{
				string text = "/proc/cpuinfo";
				string text2 = Logger.g(text);
				if (text2 == null)
				{
					Logger.Error("could not read cpu info.", null);
				}
				else
				{
					string text3 = string.Empty;
					string text4 = string.Empty;
					string text5 = string.Empty;
					string text6 = string.Empty;
					string text7 = string.Empty;
					// Lines are split on '\n' only; ParseCpuInfoValue trims each value, which also
					// removes a trailing '\r' or spaces.
					string[] array = text2.Split(new char[]
					{
						'\n'
					});
					// Every line is checked against all five prefixes, so when a key appears more
					// than once (for example in one block per core) the last occurrence wins.
					for (int i = 0; i < array.Length; i++)
					{
						string text8 = array[i];
						if (text8.StartsWith("CPU implementer"))
						{
							text3 = DeviceInfo.ParseCpuInfoValue(text8);
						}
						if (text8.StartsWith("CPU architecture"))
						{
							text4 = DeviceInfo.ParseCpuInfoValue(text8);
						}
						if (text8.StartsWith("CPU variant"))
						{
							text5 = DeviceInfo.ParseCpuInfoValue(text8);
						}
						if (text8.StartsWith("CPU part"))
						{
							text6 = DeviceInfo.ParseCpuInfoValue(text8);
						}
						if (text8.StartsWith("CPU revision"))
						{
							text7 = DeviceInfo.ParseCpuInfoValue(text8);
						}
					}
					// The result always has five semicolon-separated fields, and a key that was
					// not found stays empty, so no matches at all gives ";;;;".
					processorType = string.Concat(new string[]
					{
						text3,
						";",
						text4,
						";",
						text5,
						";",
						text6,
						";",
						text7
					});
				}
			}
			return processorType;
		}

		public static string GetMaxCpuFrequency()
		{
			// Starts as the empty string, so callers get "" rather than null off Android or when
			// the read fails.
			string result = string.Empty;
			if (Application.platform == RuntimePlatform.Android)
			{
				string path = "/sys/devices/system/cpu/cpu0/cpufreq/cpuinfo_max_freq";
				string text = Logger.g(path);
				if (text == null)
				{
					Logger.Error("could not read cpu frequency.", null);
				}
				else
				{
					// The text is returned as Logger.g gives it, with no trimming or conversion to
					// a number.
					result = text;
				}
			}
			return result;
		}

		public static string GetCurrentCpuFrequency()
		{
			string result = string.Empty;
			if (Application.platform == RuntimePlatform.Android)
			{
				string path = "/sys/devices/system/cpu/cpu0/cpufreq/scaling_cur_freq";
				string text = Logger.g(path);
				if (text == null)
				{
					Logger.Error("could not read current cpu frequency.", null);
				}
				else
				{
					result = text;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns -1 off iOS. Only the major version before the first dot is parsed, so
		/// "iPhone OS 10.3" gives 10.
		/// </summary>
		public static float GetIosVersion()
		{
			// float.TryParse sets result to 0 when the major part fails to parse, so on iOS the
			// method can return 0 rather than -1.
			float result = -1f;
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// Traced: "iPhone OS 10.3" becomes "10.3", the dot is at index 2 and "10" is
				// parsed; without a dot the whole remainder is parsed.
				string s = SystemInfo.operatingSystem.Replace("iPhone OS ", string.Empty);
				int dot = s.IndexOf('.');
				float.TryParse((dot >= 0) ? s.Substring(0, dot) : s, out result);
			}
			return result;
		}

		public static string GetDeviceModel()
		{
			// On iPhone a non-empty "platform" value in PlayerPrefs replaces the model; a missing
			// or empty key keeps SystemInfo.deviceModel.
			string result = SystemInfo.deviceModel;
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				string @string = PlayerPrefs.GetString("platform");
				if (!string.IsNullOrEmpty(@string))
				{
					result = @string;
				}
			}
			return result;
		}

		private static string ParseCpuInfoValue(string line)
		{
			string result = string.Empty;
			// Splits at the first colon only, so "Processor : X: Y" gives "X: Y"; a line without a
			// colon gives "".
			int num = line.IndexOf(':');
			if (num >= 0)
			{
				result = line.Substring(num + 1);
				result = result.Trim();
			}
			return result;
		}

		private string CollectInfo()
		{
			string text = string.Empty;
			string[] array = RuntimeFlags.PathUtility.b();
			if (array != null)
			{
				// Elements are joined with "/" between them and none at the end; a null array
				// leaves the MAC field empty.
				for (int i = 0; i < array.Length; i++)
				{
					text += array[i];
					if (i < array.Length - 1)
					{
						text += "/";
					}
				}
			}
			// An object array lets the numeric and bool SystemInfo values go through Concat's
			// ToString, so the booleans appear as "True" or "False".
			string text2 = string.Concat(new object[]
			{
				"U1&MODEL=",
				DeviceInfo.GetDeviceModel(),
				"&OS=",
				SystemInfo.operatingSystem,
				"&CPU=",
				DeviceInfo.GetCpuInfo(),
				"&CPU_COUNT=",
				SystemInfo.processorCount,
				"&CPU_FREQ=",
				DeviceInfo.GetMaxCpuFrequency(),
				"&SYS_MEM=",
				SystemInfo.systemMemorySize,
				"&VIDEO_MEMSIZE=",
				SystemInfo.graphicsMemorySize,
				"&VIDEO=",
				SystemInfo.graphicsDeviceName,
				"&GFX_VENDOR=",
				SystemInfo.graphicsDeviceVendor,
				"&GFX_DEVICEID=",
				SystemInfo.graphicsDeviceID,
				"&GFX_VENDORID=",
				SystemInfo.graphicsDeviceVendorID,
				"&GFX_APIVERSION=",
				SystemInfo.graphicsDeviceVersion,
				"&GFX_SHADERVERSION=",
				SystemInfo.graphicsShaderLevel,
				"&GFX_CAP_SHADOWS=",
				SystemInfo.supportsShadows,
				"&GFX_CAP_RENDERTEX=",
				SystemInfo.supportsRenderTextures,
				"&GFX_CAP_IMAGEFX=",
				SystemInfo.supportsImageEffects,
				"&MAC=",
				text,
				"&DEVICE=",
				SystemInfo.deviceUniqueIdentifier
			});
			// Callers of GetInfo get this encoded form, not the raw key=value text.
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(text2));
		}
	}
}
