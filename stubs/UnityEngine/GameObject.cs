// Stand-in for the Unity engine: GameObject, a node of the scene tree holding components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool keepOnLoad;
		private bool activeSelfValue = true;
		private Transform transformValue;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			this.transformValue = new Transform();
			this.transformValue.gameObjectValue = this;
			this.components.Add(this.transformValue);
			PlayerLoop.Register(this);
		}

		public Transform transform
		{
			get { return this.transformValue; }
		}

		public int layer { get; set; }

		/// <summary>
		/// This stub accepts any string as a tag, unlike Unity, which throws a UnityException when
		/// the tag is not defined in its tag manager.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool activeSelf
		{
			get { return this.activeSelfValue; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform p = this.transformValue.parent;
				return this.activeSelfValue && (p == null || p.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (value == this.activeSelfValue)
			{
				return;
			}
			bool wasActive = this.activeInHierarchy;
			this.activeSelfValue = value;
			if (wasActive != this.activeInHierarchy)
			{
				this.OnActiveChanged(value);
			}
		}

		// Sends OnEnable/OnDisable to the enabled behaviours of this object and its active children.
		internal void OnActiveChanged(bool nowActive)
		{
			foreach (Component c in this.components.ToArray())
			{
				if (nowActive && !PlayerLoop.WasAwakened(c))
				{
					PlayerLoop.Awaken(c);
				}
				else if (c is Behaviour b && b.enabled && PlayerLoop.WasAwakened(c))
				{
					PlayerLoop.CallMessage(b, nowActive ? "OnEnable" : "OnDisable");
				}
				if (!nowActive && c is MonoBehaviour mb)
				{
					mb.StopAllCoroutines();
				}
			}
			foreach (Transform child in this.transformValue.children.ToArray())
			{
				if (child.gameObject.activeSelfValue)
				{
					child.gameObject.OnActiveChanged(nowActive);
				}
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)this.AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObjectValue = this;
			c.name = this.name;
			this.components.Add(c);
			foreach (Type required in RequiredComponents(componentType))
			{
				if (this.GetComponent(required) == null)
				{
					this.AddComponent(required);
				}
			}
			PlayerLoop.Awaken(c);
			return c;
		}

		// The types named by [RequireComponent(...)] on the component's class (read from the attribute's Type fields/properties).
		private static IEnumerable<Type> RequiredComponents(Type componentType)
		{
			foreach (object attr in componentType.GetCustomAttributes(true))
			{
				Type at = attr.GetType();
				if (!at.Name.StartsWith("RequireComponent", StringComparison.Ordinal))
				{
					continue;
				}
				foreach (System.Reflection.FieldInfo f in at.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
				{
					if (f.FieldType == typeof(Type) && f.GetValue(attr) is Type t)
					{
						yield return t;
					}
				}
			}
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in this.components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)this.GetComponent(typeof(T));
		}

		public T[] GetComponents<T>()
		{
			return this.components.Where(c => !c.destroyed).OfType<T>().ToArray();
		}

		internal Component[] GetComponents(Type type)
		{
			return this.components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return (T)(object)this.GetComponentInChildren(typeof(T));
		}

		public Component GetComponentInChildren(Type type)
		{
			if (!this.activeInHierarchy)
			{
				return null;
			}
			Component own = this.GetComponent(type);
			if (own != null)
			{
				return own;
			}
			foreach (Transform child in this.transformValue.children)
			{
				Component found = child.gameObject.GetComponentInChildren(type);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = this.transformValue; t != null; t = t.parent)
			{
				Component c = t.gameObject.GetComponent(typeof(T));
				if (c != null)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return this.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> found = new List<Component>();
			this.CollectInChildren(typeof(T), includeInactive, found);
			return found.Cast<T>().ToArray();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return this.GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			this.CollectInChildren(type, includeInactive, found);
			return found.ToArray();
		}

		internal void CollectInChildren(Type type, bool includeInactive, List<Component> found)
		{
			if (!includeInactive && !this.activeSelfValue)
			{
				return;
			}
			found.AddRange(this.GetComponents(type));
			foreach (Transform child in this.transformValue.children)
			{
				child.gameObject.CollectInChildren(type, includeInactive, found);
			}
		}

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			if (name.Contains('/'))
			{
				string[] parts = name.TrimStart('/').Split('/');
				foreach (GameObject root in PlayerLoop.AllObjects().Where(g => g.transform.parent == null && g.activeSelf))
				{
					if (root.name == parts[0])
					{
						Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
						if (t != null && t.gameObject.activeInHierarchy)
						{
							return t.gameObject;
						}
					}
				}
				return null;
			}
			return PlayerLoop.AllObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		public static GameObject FindWithTag(string tag)
		{
			return FindGameObjectsWithTag(tag).FirstOrDefault();
		}

		/// <summary>
		/// A tag that is not defined gives an empty array here, and FindWithTag gives null, unlike
		/// Unity, which throws a UnityException for it.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return PlayerLoop.AllObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}

		/// <summary>
		/// This stub always adds a MeshCollider and a mesh with only its name set. Unity adds the
		/// primitive's geometry and a box, sphere or capsule collider for a cube, sphere, capsule
		/// or cylinder, and a mesh collider only for a plane or quad.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
			go.AddComponent<MeshRenderer>();
			go.AddComponent<MeshCollider>();
			return go;
		}

		// A copy of the tree as the engine makes it: the scripts' serialized lists and plain classes are copied,
		// and their references to objects and components of the tree point at the copies.
		internal static GameObject Instantiate(GameObject original)
		{
			GameObject copy = original.Clone(null);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			Pair(original, copy, map);
			foreach (KeyValuePair<object, object> pair in map.ToList())
			{
				if (pair.Value is MonoBehaviour script)
				{
					foreach (System.Reflection.FieldInfo field in SerializedFields(script.GetType()))
					{
						field.SetValue(script, CopyValue(field.GetValue(script), map));
					}
				}
			}
			return copy;
		}

		private static void Pair(GameObject original, GameObject copy, Dictionary<object, object> map)
		{
			map[original] = copy;
			List<Component> copies = copy.components.Where(c => !(c is Transform)).ToList();
			List<Component> originals = original.components.Where(c => !(c is Transform) && !c.destroyed).ToList();
			map[original.transformValue] = copy.transformValue;
			for (int i = 0; i < originals.Count && i < copies.Count; i++)
			{
				map[originals[i]] = copies[i];
			}
			for (int i = 0; i < original.transformValue.children.Count; i++)
			{
				Pair(original.transformValue.children[i].gameObject, copy.transformValue.children[i].gameObject, map);
			}
		}

		private static IEnumerable<System.Reflection.FieldInfo> SerializedFields(Type type)
		{
			for (Type t = type; t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
			{
				foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
				{
					if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeFieldAttribute), true)))
					{
						yield return f;
					}
				}
			}
		}

		private static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null || value is string || value.GetType().IsValueType)
			{
				return value;
			}
			if (value is Object)
			{
				return map.TryGetValue(value, out object mapped) ? mapped : value;
			}
			if (value is System.Collections.IList list && (value is Array || value.GetType().IsGenericType))
			{
				System.Collections.IList copy = value is Array array ? (System.Collections.IList)array.Clone() : (System.Collections.IList)Activator.CreateInstance(value.GetType(), list);
				for (int i = 0; i < copy.Count; i++)
				{
					copy[i] = CopyValue(copy[i], map);
				}
				return copy;
			}
			if (!value.GetType().IsSerializable)
			{
				return value;
			}
			if (!map.TryGetValue(value, out object made))
			{
				made = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType());
				map[value] = made;
				foreach (System.Reflection.FieldInfo f in value.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
				{
					f.SetValue(made, f.IsNotSerialized ? f.GetValue(value) : CopyValue(f.GetValue(value), map));
				}
			}
			return made;
		}

		// Copies this object, its components (field by field) and its children, then wakes the copies.
		internal GameObject Clone(Transform parent)
		{
			GameObject copy = new GameObject(parent == null ? this.name + "(Clone)" : this.name);
			copy.layer = this.layer;
			copy.tag = this.tag;
			copy.activeSelfValue = this.activeSelfValue;
			Transform t = copy.transformValue;
			t.SetParent(parent);
			t.localPosition = this.transformValue.localPosition;
			t.localRotation = this.transformValue.localRotation;
			t.localScale = this.transformValue.localScale;
			List<Component> added = new List<Component>();
			foreach (Component c in this.components)
			{
				if (c is Transform || c.destroyed)
				{
					continue;
				}
				Component cc = c.CloneFor(copy);
				copy.components.Add(cc);
				added.Add(cc);
			}
			foreach (Transform child in this.transformValue.children)
			{
				child.gameObject.Clone(t);
			}
			foreach (Component cc in added)
			{
				PlayerLoop.Awaken(cc);
			}
			return copy;
		}

		internal override void DestroyNow()
		{
			if (this.destroyed)
			{
				return;
			}
			foreach (Transform child in this.transformValue.children.ToArray())
			{
				child.gameObject.DestroyNow();
			}
			foreach (Component c in this.components.ToArray())
			{
				c.DestroyNow();
			}
			this.transformValue.SetParent(null);
			base.DestroyNow();
			PlayerLoop.Unregister(this);
		}
	}
}
