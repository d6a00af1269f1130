// Stand-in for the Unity engine: materials and shaders; their properties are kept, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
			this.shader = shader;
			this.name = shader != null ? shader.name : string.Empty;
		}

		public Material(Material source)
		{
			this.shader = source.shader;
			this.name = source.name;
			this.properties = new Dictionary<string, object>(source.properties);
		}

		public Shader shader { get; set; }

		public Texture mainTexture
		{
			get { return this.GetTexture("_MainTex"); }
			set { this.SetTexture("_MainTex", value); }
		}

		public Color color
		{
			get { return this.properties.TryGetValue("_Color", out object c) ? (Color)c : new Color(1f, 1f, 1f, 1f); }
			set { this.SetColor("_Color", value); }
		}

		// A property is known once set, and the main texture and colour exist on every material.
		public bool HasProperty(string propertyName)
		{
			return propertyName == "_MainTex" || propertyName == "_Color" || this.properties.ContainsKey(propertyName);
		}

		public Texture GetTexture(string propertyName)
		{
			return this.properties.TryGetValue(propertyName, out object t) ? t as Texture : null;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			this.properties[propertyName] = texture;
		}

		public Vector2 GetTextureOffset(string propertyName)
		{
			return this.properties.TryGetValue(propertyName + "_Offset", out object o) ? (Vector2)o : new Vector2(0f, 0f);
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			this.properties[propertyName + "_Offset"] = offset;
		}

		public void SetColor(string propertyName, Color color)
		{
			this.properties[propertyName] = color;
		}

		public void SetFloat(string propertyName, float value)
		{
			this.properties[propertyName] = value;
		}

		// Nothing is drawn, so there is no pass to activate; the pass exists when the shader does.
		public bool SetPass(int pass)
		{
			return this.shader != null;
		}
	}

	// Stand-in for the Unity engine: a shader (name only) and the global shader values.
	public class Shader : Object
	{
		internal static readonly Dictionary<string, Vector4> globalVectors = new Dictionary<string, Vector4>();

		public bool isSupported
		{
			get { return true; }
		}

		public static void SetGlobalVector(string propertyName, Vector4 vec)
		{
			globalVectors[propertyName] = vec;
		}
	}
}
