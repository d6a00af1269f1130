using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Magic.Framework
{
	/// <summary>
	/// One instance per type, created on first use. A request for a base type returns the
	/// registered instance of a subclass, or creates the one concrete leaf subclass.
	/// </summary>
	public static class ServiceRegistry
	{
		private static readonly List<object> instances = new List<object>();
		private static readonly Dictionary<Type, object> byType = new Dictionary<Type, object>();
		private static Type[] allTypes;

		public static T Get<T>() where T : class
		{
			return (T)Get(typeof(T));
		}

		public static object Get(Type type)
		{
			object found = Find(type);
			if (found != null)
			{
				return found;
			}
			object created = Create(ResolveConcrete(type));
			Register(created);
			return created;
		}

		/// <summary>The registered instance for the type, or null.</summary>
		public static object Find(Type type)
		{
			object found;
			if (byType.TryGetValue(type, out found))
			{
				return found;
			}
			for (int i = 0; i < instances.Count; i++)
			{
				if (type.IsInstanceOfType(instances[i]))
				{
					byType[type] = instances[i];
					return instances[i];
				}
			}
			return null;
		}

		public static bool Has(Type type)
		{
			return Find(type) != null;
		}

		/// <summary>Makes the instance the one returned for its own type and its base types.</summary>
		public static void Register(object instance)
		{
			if (instance == null || instances.Contains(instance))
			{
				return;
			}
			instances.Add(instance);
			for (Type t = instance.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				if (!byType.ContainsKey(t))
				{
					byType[t] = instance;
				}
			}
		}

		private static Type ResolveConcrete(Type type)
		{
			if (allTypes == null)
			{
				allTypes = type.Assembly.GetTypes();
			}
			List<Type> leaves = allTypes.Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition && type.IsAssignableFrom(t)
				&& !allTypes.Any(s => s != t && s.BaseType == t)).ToList();
			if (leaves.Count == 1)
			{
				return leaves[0];
			}
			return type;
		}

		private static object Create(Type type)
		{
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject host = new GameObject(type.Name);
				UnityEngine.Object.DontDestroyOnLoad(host);
				Component component = host.AddComponent(type);
				// States run when the framework enters them, not on Unity's own Start/Update.
				Behaviour behaviour = component as Behaviour;
				if (behaviour != null && component is ControlNode)
				{
					behaviour.enabled = false;
				}
				return component;
			}
			return Activator.CreateInstance(type, true);
		}
	}
}
