using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CollisionEvents
{
	/// <summary>
	/// Shared setup of the collision system: the worker queue that runs pair tests in parallel.
	/// </summary>
	public static class Physics2
	{
		private static readonly object sync = new object();
		private static bool initialized;

		/// <summary>Sets the worker queue up once.</summary>
		public static void EnsureInitialized()
		{
			lock (sync)
			{
				if (!initialized)
				{
					ThreadManager.Clear();
					initialized = true;
				}
			}
		}

		/// <summary>Queue of tasks run together by Execute.</summary>
		public static class ThreadManager
		{
			private static readonly List<KeyValuePair<Action<object>, object>> tasks = new List<KeyValuePair<Action<object>, object>>();

			internal static void Clear()
			{
				lock (tasks)
				{
					tasks.Clear();
				}
			}

			public static void AddTask(Action<object> task, object state)
			{
				lock (tasks)
				{
					tasks.Add(new KeyValuePair<Action<object>, object>(task, state));
				}
			}

			/// <summary>Runs every queued task on worker threads and returns when all are done.</summary>
			public static void Execute()
			{
				KeyValuePair<Action<object>, object>[] queued;
				lock (tasks)
				{
					queued = tasks.ToArray();
					tasks.Clear();
				}
				Parallel.ForEach(queued, item => item.Key(item.Value));
			}
		}
	}
}
