// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (scripts with coroutines).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectValue;

		public GameObject gameObject
		{
			get { return this.gameObjectValue; }
		}

		public Transform transform
		{
			get { return this.gameObjectValue?.transform; }
		}

		public override string name
		{
			get { return this.gameObjectValue != null ? this.gameObjectValue.name : base.name; }
			set
			{
				if (this.gameObjectValue != null)
				{
					this.gameObjectValue.name = value;
				}
				base.name = value;
			}
		}

		public Renderer renderer
		{
			get { return this.GetComponent<Renderer>(); }
		}

		public Component GetComponent(Type type)
		{
			return this.gameObjectValue.GetComponent(type);
		}

		public T GetComponent<T>()
		{
			return this.gameObjectValue.GetComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			return this.gameObjectValue.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return this.gameObjectValue.GetComponentInChildren<T>();
		}

		public T GetComponentInParent<T>()
		{
			return this.gameObjectValue.GetComponentInParent<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return this.gameObjectValue.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return this.gameObjectValue.GetComponentsInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return this.gameObjectValue.GetComponentsInChildren(type);
		}

		// A field-by-field copy placed on another object (used by Instantiate).
		internal virtual Component CloneFor(GameObject owner)
		{
			Component copy = (Component)this.MemberwiseClone();
			copy.gameObjectValue = owner;
			return copy;
		}

		internal override void DestroyNow()
		{
			if (this.destroyed)
			{
				return;
			}
			if (this is Behaviour b && b.enabled && this.gameObjectValue != null && this.gameObjectValue.activeInHierarchy && PlayerLoop.WasAwakened(this))
			{
				PlayerLoop.CallMessage(this, "OnDisable");
			}
			if (PlayerLoop.WasAwakened(this))
			{
				PlayerLoop.CallMessage(this, "OnDestroy");
			}
			(this as MonoBehaviour)?.StopAllCoroutines();
			PlayerLoop.Forget(this);
			base.DestroyNow();
			if (this.gameObjectValue != null && !(this is Transform))
			{
				this.gameObjectValue.components.Remove(this);
			}
		}
	}

	// Stand-in for the Unity engine: a component that can be switched on and off.
	public class Behaviour : Component
	{
		private bool enabledValue = true;

		public bool enabled
		{
			get { return this.enabledValue; }
			set
			{
				if (value == this.enabledValue)
				{
					return;
				}
				this.enabledValue = value;
				if (this.gameObject != null && this.gameObject.activeInHierarchy && PlayerLoop.WasAwakened(this))
				{
					PlayerLoop.CallMessage(this, value ? "OnEnable" : "OnDisable");
				}
			}
		}

	}

	// Stand-in for the Unity engine: the base of scripts; the player loop calls their messages and coroutines.
	public class MonoBehaviour : Behaviour
	{
		internal List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine co = new Coroutine(this, routine);
			this.coroutines.Add(co);
			// As in the engine, the routine runs up to its first yield right away.
			co.Step();
			return co;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine co in this.coroutines.ToArray())
			{
				if (co.Runs(routine))
				{
					co.Stop();
				}
			}
		}

		public void StopCoroutine(Coroutine routine)
		{
			routine?.Stop();
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in this.coroutines.ToArray())
			{
				co.Stop();
			}
		}

		internal override Component CloneFor(GameObject owner)
		{
			MonoBehaviour copy = (MonoBehaviour)base.CloneFor(owner);
			copy.coroutines = new List<Coroutine>();
			return copy;
		}
	}
}
