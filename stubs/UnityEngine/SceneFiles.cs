// Stand-in for the Unity engine: the part of a level's content that sets the scripts' fields. After LevelFile has
// built the objects Assets/Levels/<level>.txt lists, Assets/Levels/<level>.xml (when there is one) adds objects
// with components and field values (a placeholder of the art); a root it names that the level already has is used.
//
// Format: <Scene> holds <GameObject name="" layer="" active="" tag="" position="x,y,z"> elements, nested as the
// object tree. A <Component type="TypeName"> element adds that component; its child elements set the field or
// property of their name. A value is the element's text or value="" (numbers, bools, enums, strings; Color
// "r,g,b,a"; Vector3 "x,y,z"); src="path" loads a texture from Assets/Resources; shader="name" makes a material
// (its <Texture name="" src=""/> and <Color name="" value=""/> children set its properties); path="Root/Child"
// names an object of the level (a GameObject, or the component of the member's type on it), and an engine
// object with none of these is null; name="" makes a shader; a list or array
// takes one <Item> element per entry (repeat="N" repeats it); any other class is made and its members set from
// the children. An Animation takes <Clip name="" length="" loop="true"/> children.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace UnityEngine
{
	internal static class SceneFiles
	{
		private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		internal static void Load(string levelName)
		{
			string file = Path.Combine(PlayerLoopHost.AssetsRoot, "Levels", levelName + ".xml");
			if (string.IsNullOrEmpty(levelName) || !File.Exists(file))
			{
				return;
			}
			XmlDocument document = new XmlDocument();
			document.Load(file);
			List<GameObject> roots = new List<GameObject>();
			List<KeyValuePair<Component, XmlElement>> components = new List<KeyValuePair<Component, XmlElement>>();
			foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
			{
				GameObject root = PlayerLoop.AllObjects().FirstOrDefault(g => g.transform.parent == null && g.name == element.GetAttribute("name")) ?? new GameObject(element.GetAttribute("name"));
				// Built inactive, so that Awake runs once the fields are set, as after a level load.
				root.SetActive(false);
				Build(root, element, components);
				roots.Add(root);
			}
			foreach (KeyValuePair<Component, XmlElement> pair in components)
			{
				foreach (XmlElement member in pair.Value.ChildNodes.OfType<XmlElement>())
				{
					if (pair.Key is Animation animation && member.Name == "Clip")
					{
						AnimationClip clip = new AnimationClip { name = member.GetAttribute("name"), length = Float(member.GetAttribute("length")) };
						clip.wrapMode = member.GetAttribute("loop") == "true" ? WrapMode.Loop : WrapMode.Default;
						animation.AddClip(clip, clip.name);
						continue;
					}
					SetMember(pair.Key, member, roots);
				}
			}
			for (int i = 0; i < roots.Count; i++)
			{
				XmlElement element = (XmlElement)document.DocumentElement.ChildNodes.OfType<XmlElement>().ElementAt(i);
				roots[i].SetActive(element.GetAttribute("active") != "false");
			}
		}

		private static void Build(GameObject go, XmlElement element, List<KeyValuePair<Component, XmlElement>> components)
		{
			if (element.HasAttribute("layer"))
			{
				go.layer = int.Parse(element.GetAttribute("layer"), CultureInfo.InvariantCulture);
			}
			if (element.HasAttribute("tag"))
			{
				go.tag = element.GetAttribute("tag");
			}
			if (element.HasAttribute("position"))
			{
				go.transform.localPosition = (Vector3)Parse(element.GetAttribute("position"), typeof(Vector3));
			}
			foreach (XmlElement child in element.ChildNodes.OfType<XmlElement>())
			{
				if (child.Name == "GameObject")
				{
					GameObject childObject = new GameObject(child.GetAttribute("name"));
					childObject.transform.SetParent(go.transform);
					Build(childObject, child, components);
					if (child.GetAttribute("active") == "false")
					{
						childObject.SetActive(false);
					}
				}
				else if (child.Name == "Component")
				{
					Type type = FindType(child.GetAttribute("type"));
					if (type == null)
					{
						Debug.LogError("Scene: unknown component type " + child.GetAttribute("type"));
						continue;
					}
					components.Add(new KeyValuePair<Component, XmlElement>(go.GetComponent(type) ?? go.AddComponent(type), child));
				}
			}
		}

		private static Type FindType(string name)
		{
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(name, false);
				if (type != null)
				{
					return type;
				}
			}
			return null;
		}

		private static void SetMember(object target, XmlElement element, List<GameObject> roots)
		{
			Type type = target.GetType();
			FieldInfo field = null;
			PropertyInfo property = null;
			for (Type t = type; t != null && field == null && property == null; t = t.BaseType)
			{
				field = t.GetField(element.Name, Members | BindingFlags.DeclaredOnly);
				property = field == null ? t.GetProperty(element.Name, Members | BindingFlags.DeclaredOnly) : null;
			}
			Type memberType = field != null ? field.FieldType : property != null && property.CanWrite ? property.PropertyType : null;
			if (memberType == null)
			{
				Debug.LogError("Scene: " + type.Name + " has no member " + element.Name);
				return;
			}
			object value = Value(element, memberType, roots);
			if (field != null)
			{
				field.SetValue(target, value);
			}
			else
			{
				property.SetValue(target, value);
			}
		}

		private static object Value(XmlElement element, Type type, List<GameObject> roots)
		{
			if (element.HasAttribute("path"))
			{
				Transform found = FindPath(element.GetAttribute("path"), roots);
				if (found == null || type == typeof(GameObject))
				{
					return found != null ? found.gameObject : null;
				}
				return found.gameObject.GetComponent(type);
			}
			if (element.HasAttribute("src"))
			{
				return Resources.Load(element.GetAttribute("src"), typeof(Texture2D));
			}
			if (typeof(Object).IsAssignableFrom(type) && !element.HasAttribute("shader") && !element.HasAttribute("name"))
			{
				return null;
			}
			if (typeof(Material).IsAssignableFrom(type))
			{
				Material material = new Material(new Shader { name = element.GetAttribute("shader") });
				foreach (XmlElement property in element.ChildNodes.OfType<XmlElement>())
				{
					if (property.Name == "Texture")
					{
						material.SetTexture(property.GetAttribute("name"), (Texture)Resources.Load(property.GetAttribute("src"), typeof(Texture2D)));
					}
					else if (property.Name == "Color")
					{
						material.SetColor(property.GetAttribute("name"), (Color)Parse(property.GetAttribute("value"), typeof(Color)));
					}
				}
				return material;
			}
			if (type == typeof(Shader))
			{
				return new Shader { name = element.GetAttribute("name") };
			}
			Type itemType = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
			if (itemType != null)
			{
				IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
				foreach (XmlElement item in element.ChildNodes.OfType<XmlElement>())
				{
					int repeat = item.HasAttribute("repeat") ? int.Parse(item.GetAttribute("repeat"), CultureInfo.InvariantCulture) : 1;
					for (int i = 0; i < repeat; i++)
					{
						items.Add(Value(item, itemType, roots));
					}
				}
				if (!type.IsArray)
				{
					return items;
				}
				Array array = Array.CreateInstance(itemType, items.Count);
				items.CopyTo(array, 0);
				return array;
			}
			if (type == typeof(string) || type.IsPrimitive || type.IsEnum || type == typeof(Color) || type == typeof(Vector3))
			{
				return Parse(element.HasAttribute("value") ? element.GetAttribute("value") : element.InnerText.Trim(), type);
			}
			object made = Activator.CreateInstance(type, true);
			foreach (XmlElement member in element.ChildNodes.OfType<XmlElement>())
			{
				SetMember(made, member, roots);
			}
			return made;
		}

		private static Transform FindPath(string path, List<GameObject> roots)
		{
			string[] parts = path.Split(new[] { '/' }, 2);
			GameObject root = roots.FirstOrDefault(r => r.name == parts[0]);
			if (root == null)
			{
				Debug.LogError("Scene: no object " + path);
				return null;
			}
			return parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
		}

		private static object Parse(string text, Type type)
		{
			if (type == typeof(string))
			{
				return text;
			}
			if (type.IsEnum)
			{
				return Enum.Parse(type, text);
			}
			if (type == typeof(Color) || type == typeof(Vector3))
			{
				float[] v = text.Split(',').Select(Float).ToArray();
				return type == typeof(Color) ? (object)new Color(v[0], v[1], v[2], v.Length > 3 ? v[3] : 1f) : new Vector3(v[0], v[1], v[2]);
			}
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		private static float Float(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}
	}
}
