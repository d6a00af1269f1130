using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Colours the dress: two blend colours and a colour-blend texture chosen by index, written into
/// the materials of the MaterialSwitcher on the same object.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class DressCustomizer : MonoBehaviour
{
	private const string Color0Property = "_Color0";
	private const string Color1Property = "_Color1";
	private const string ColorblendProperty = "_ColorblendTex";

	public List<Texture2D> ColorblendTextures = new List<Texture2D>();

	private MaterialSwitcher switcher;
	private Color color0;
	private Color color1;
	private int colorblendTexture;

	protected MaterialSwitcher we
	{
		get
		{
			if (switcher == null)
			{
				switcher = GetComponent<MaterialSwitcher>();
			}

			return switcher;
		}
	}

	public Color Color0
	{
		get { return color0; }
		set
		{
			color0 = value;
			A(Color0Property, value);
		}
	}

	public Color Color1
	{
		get { return color1; }
		set
		{
			color1 = value;
			A(Color1Property, value);
		}
	}

	/// <summary>
	/// Index into ColorblendTextures; an index outside the list leaves the materials unchanged.
	/// </summary>
	public int ColorblendTexture
	{
		get { return colorblendTexture; }
		set
		{
			colorblendTexture = value;
			if (we == null || value < 0 || value >= ColorblendTextures.Count)
			{
				return;
			}

			foreach (Material m in we.Materials)
			{
				if (m != null && m.HasProperty(ColorblendProperty))
				{
					m.SetTexture(ColorblendProperty, ColorblendTextures[value]);
				}
			}
		}
	}

	/// <summary>
	/// Sets the colour on every material of the switcher.
	/// </summary>
	protected virtual void A(string property, Color color)
	{
		if (we == null)
		{
			return;
		}

		foreach (Material m in we.Materials)
		{
			if (m != null)
			{
				m.SetColor(property, color);
			}
		}
	}
}
