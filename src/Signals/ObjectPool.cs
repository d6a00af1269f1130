/*
 * Reuses objects: GetNew pops a returned one under a lock or else calls the factory outside it,
 * and GiveBack pushes any item unchecked. The default factory, Activator.CreateInstance<T>, needs
 * a parameterless constructor.
 */
using System;
using System.Collections.Generic;

namespace Signals
{
	/// <summary>
	/// Thread-safe pool of reusable objects.
	/// </summary>
	public class ObjectPool<T> where T : class
	{
		private readonly Stack<T> free = new Stack<T>();
		private readonly Func<T> create;

		public ObjectPool() : this(Activator.CreateInstance<T>)
		{
		}

		public ObjectPool(Func<T> create)
		{
			this.create = create;
		}

		public T GetNew()
		{
			lock (free)
			{
				if (free.Count > 0)
				{
					return free.Pop();
				}
			}
			return create();
		}

		public void GiveBack(T item)
		{
			lock (free)
			{
				free.Push(item);
			}
		}
	}
}
