using UnityEngine;

namespace Magic.Gui
{
	/// <summary>
	/// The art variant folders GUI textures are looked up in, best first: "hd" art ahead of "sd" on
	/// screens at least 1280 pixels wide, the other way round on smaller ones.
	/// </summary>
	public class ResourceMapper
	{
		public string[] Variants
		{
			get { return Mathf.Max(Screen.width, Screen.height) >= 1280 ? new[] { "hd", "sd" } : new[] { "sd", "hd" }; }
		}
	}
}
