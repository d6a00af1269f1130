using System.Collections.Generic;
using Controls;
using UnityEngine;

namespace Magic.Platform.State
{
	/// <summary>
	/// A HUD input view made of HUD scene objects found by name (made empty when the scene has
	/// none). Each element fades from its own alpha and is scaled with the HUD layout.
	/// </summary>
	public class HudSchemeView : HudInputView
	{
		private readonly Dictionary<GUITexture, Rect> baseInsets = new Dictionary<GUITexture, Rect>();

		/// <summary>The scene object's component of type T, or a new object with one.</summary>
		public static T FindOrCreate<T>(string objectName) where T : Component
		{
			GameObject hudObject = GameObject.Find(objectName);
			T component = hudObject != null ? hudObject.GetComponentInChildren<T>() : null;
			if (component == null)
			{
				component = (hudObject ?? new GameObject(objectName)).AddComponent<T>();
			}
			return component;
		}

		/// <summary>Where the element is on the screen, in pixels from the bottom left.</summary>
		public static Rect ScreenRect(GUITexture element)
		{
			Vector3 position = element.transform.position;
			Rect inset = element.pixelInset;
			return new Rect(position.x * Screen.width + inset.x, position.y * Screen.height + inset.y, inset.width, inset.height);
		}

		protected GUITexture AddTexture(string objectName)
		{
			GUITexture element = HudSchemeView.FindOrCreate<GUITexture>(objectName);
			this.baseInsets[element] = element.pixelInset;
			this.fadeDurations[element] = element.color.a;
			return element;
		}

		protected GUIText AddText(string objectName)
		{
			GUIText element = HudSchemeView.FindOrCreate<GUIText>(objectName);
			this.fadeDurations[element] = element.material.color.a;
			return element;
		}

		/// <summary>Scales every image from its size in the scene.</summary>
		public override void OnFadeStep(float scale, float alpha)
		{
			foreach (KeyValuePair<GUITexture, Rect> entry in this.baseInsets)
			{
				Rect b = entry.Value;
				entry.Key.pixelInset = new Rect(b.x * scale, b.y * scale, b.width * scale, b.height * scale);
			}
		}
	}
}
