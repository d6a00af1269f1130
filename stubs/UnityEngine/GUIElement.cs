// Stand-in for the Unity engine: GUIText and GUITexture, screen elements placed by their transform (recorded with the GUI).
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIElement : Behaviour
	{
		// Adds every active element to the frame's GUI record; the transform's x, y are screen fractions (y up).
		internal static void RecordAll(List<PlayerLoopHost.GuiRecord> records)
		{
			foreach (Object o in FindObjectsOfType(typeof(GUIElement)))
			{
				GUIElement element = (GUIElement)o;
				if (!element.enabled)
				{
					continue;
				}
				Vector3 p = element.transform.position;
				float x = p.x * Screen.width;
				float y = (1f - p.y) * Screen.height;
				if (element is GUIText text)
				{
					records.Add(new PlayerLoopHost.GuiRecord("GUIText", new Rect(x, y, 0f, 0f), text.text));
				}
				else if (element is GUITexture texture)
				{
					Rect inset = texture.pixelInset;
					Rect r = new Rect(x + inset.x, y - inset.y - inset.height, inset.width, inset.height);
					records.Add(new PlayerLoopHost.GuiRecord("GUITexture", r, texture.texture != null ? texture.texture.name : string.Empty));
				}
			}
		}
	}

	// Stand-in for the Unity engine: a text element of the screen.
	public class GUIText : GUIElement
	{
		public string text { get; set; } = string.Empty;

		public int fontSize { get; set; }

		public float lineSpacing { get; set; } = 1f;

		public Material material { get; set; } = new Material((Shader)null);
	}

	// Stand-in for the Unity engine: an image element of the screen.
	public class GUITexture : GUIElement
	{
		public Texture2D texture { get; set; }

		public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);

		public Rect pixelInset { get; set; }
	}
}
