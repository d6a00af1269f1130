// Stand-in for the Unity engine: the base of every engine object (name, destroy, find, instantiate).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		private string objectName = string.Empty;
		internal bool destroyed;

		public virtual string name
		{
			get { return this.objectName; }
			set { this.objectName = value ?? string.Empty; }
		}

		public HideFlags hideFlags { get; set; }

		public override string ToString()
		{
			return this.name + " (" + this.GetType().Name + ")";
		}

		// A destroyed object compares equal to null and is false, as in the engine.
		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.destroyed;
			bool bNull = ReferenceEquals(b, null) || b.destroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : (other == null && !this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static void Destroy(Object obj)
		{
			if (obj)
			{
				PlayerLoop.ScheduleDestroy(obj);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if (obj)
			{
				obj.DestroyNow();
			}
		}

		// Marks the object gone; GameObject and Component take their part of the tree down with it.
		internal virtual void DestroyNow()
		{
			this.destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go)
			{
				go.transform.root.gameObject.keepOnLoad = true;
			}
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		// Objects on active GameObjects; the array's element type is the asked type, so callers can cast it to T[].
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in PlayerLoop.AllObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType(c))
					{
						found.Add(c);
					}
				}
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return result as Object[] ?? found.ToArray();
		}

		public static Object Instantiate(Object original)
		{
			if (original is GameObject go)
			{
				return GameObject.Instantiate(go);
			}
			if (original is Component c)
			{
				return GameObject.Instantiate(c.gameObject).GetComponent(c.GetType());
			}
			Object copy = (Object)original.MemberwiseClone();
			copy.name = original.name + "(Clone)";
			return copy;
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Instantiate(original);
			Transform t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return copy;
		}

	}

	// Stand-in for the Unity engine: an object that lives outside the scene tree.
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			return (T)CreateInstance(typeof(T));
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
			PlayerLoop.CallMessage(instance, "Awake");
			PlayerLoop.CallMessage(instance, "OnEnable");
			return instance;
		}
	}

	// Stand-in for the Unity engine: base of handles to engine-side data (AnimationState).
	public class TrackedReference
	{
	}
}
