using System;
using System.Collections.Generic;

namespace RuntimeFlags
{
	/// <summary>
	/// Holds one shared instance of each class that asks for it.
	/// </summary>
	public static class FW
	{
		public sealed class Instances
		{
			private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

			/// <summary>
			/// The shared instance of T, made on first use.
			/// </summary>
			public T a<T>() where T : class, new()
			{
				object instance;
				if (!this.instances.TryGetValue(typeof(T), out instance))
				{
					instance = new T();
					this.instances[typeof(T)] = instance;
				}
				return (T)instance;
			}
		}

		private static readonly Instances instances = new Instances();

		public static Instances A()
		{
			return FW.instances;
		}
	}
}
