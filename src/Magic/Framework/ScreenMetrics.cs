using UnityEngine;

namespace Magic.Framework
{
	/// <summary>Screen size as the states lay out their GUI (GUI units equal pixels here).</summary>
	public class ScreenMetrics
	{
		public int Width { get { return Screen.width; } }
		public int Height { get { return Screen.height; } }
		public int WidthScaled { get { return Screen.width; } }
	}

	/// <summary>The config sections the app was built with.</summary>
	public class ConfigSections
	{
		public T GetSection<T>() where T : XmlSection
		{
			return BuildConfiguration.AppConfigStore.GetSection<T>();
		}
	}
}
