// Stand-in for the Unity engine: the frame loop that wakes, updates and draws scripts (driven by PlayerLoopHost).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class PlayerLoop
	{
		private static readonly List<GameObject> objects = new List<GameObject>();
		private static readonly HashSet<Object> awakened = new HashSet<Object>();
		private static readonly HashSet<Object> started = new HashSet<Object>();
		private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<string, MethodInfo> messageCache = new Dictionary<string, MethodInfo>();
		private static float fixedTimeDebt;
		internal static string pendingLevel;
		internal static AsyncOperation pendingLevelOperation;

		internal static void Register(GameObject go)
		{
			objects.Add(go);
		}

		internal static void Unregister(GameObject go)
		{
			objects.Remove(go);
		}

		internal static GameObject[] AllObjects()
		{
			return objects.Where(g => !g.destroyed).ToArray();
		}

		internal static void Forget(Object o)
		{
			awakened.Remove(o);
			started.Remove(o);
		}

		internal static bool WasAwakened(Object o)
		{
			return awakened.Contains(o);
		}

		// Awake and OnEnable for a new component, once its object is active.
		internal static void Awaken(Component c)
		{
			if (awakened.Contains(c) || c.destroyed || !c.gameObject.activeInHierarchy)
			{
				return;
			}
			awakened.Add(c);
			CallMessage(c, "Awake");
			if (c is Behaviour b && b.enabled && !c.destroyed)
			{
				CallMessage(c, "OnEnable");
			}
		}

		internal static void ScheduleDestroy(Object obj)
		{
			pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time));
		}

		// Finds a parameterless method by name on the script's own classes (any access level, inherited too).
		private static MethodInfo FindMessage(Type type, string name)
		{
			string key = type.AssemblyQualifiedName + ":" + name;
			if (messageCache.TryGetValue(key, out MethodInfo found))
			{
				return found;
			}
			for (Type t = type; t != null && t.Assembly != typeof(PlayerLoop).Assembly; t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition);
				if (found != null)
				{
					break;
				}
			}
			messageCache[key] = found;
			return found;
		}

		internal static bool HasMessage(Object target, string name)
		{
			return FindMessage(target.GetType(), name) != null;
		}

		// Calls the message if the script has it; an exception is logged and the loop goes on, as in the engine.
		internal static void CallMessage(Object target, string name)
		{
			MethodInfo method = FindMessage(target.GetType(), name);
			if (method == null)
			{
				return;
			}
			try
			{
				object result = method.Invoke(target, null);
				if (result is System.Collections.IEnumerator routine && target is MonoBehaviour mb)
				{
					mb.StartCoroutine(routine);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		private static List<MonoBehaviour> ActiveScripts()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.components)
				{
					if (c is MonoBehaviour mb && mb.enabled && !mb.destroyed && awakened.Contains(mb))
					{
						list.Add(mb);
					}
				}
			}
			return list;
		}

		private static void CallOnActive(string name)
		{
			foreach (MonoBehaviour mb in ActiveScripts())
			{
				if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy)
				{
					CallMessage(mb, name);
				}
			}
		}

		private static void StartNewScripts()
		{
			foreach (MonoBehaviour mb in ActiveScripts())
			{
				if (started.Add(mb))
				{
					CallMessage(mb, "Start");
				}
			}
		}

		private static void StepCoroutines(bool endOfFrame)
		{
			foreach (MonoBehaviour mb in ActiveScripts().Concat(AllScriptsWithCoroutines()).Distinct())
			{
				foreach (Coroutine co in mb.coroutines.ToArray())
				{
					if (mb.destroyed || !mb.gameObject.activeInHierarchy)
					{
						break;
					}
					bool due = endOfFrame ? co.WaitsForEndOfFrame : (co.lastStepFrame != Time.frameCount && co.Ready());
					if (due && mb.coroutines.Contains(co))
					{
						co.Step();
					}
				}
			}
		}

		// Coroutines go on when their script is disabled, but not when its object is inactive.
		private static IEnumerable<MonoBehaviour> AllScriptsWithCoroutines()
		{
			foreach (GameObject go in objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.components.ToArray())
				{
					if (c is MonoBehaviour mb && mb.coroutines.Count > 0)
					{
						yield return mb;
					}
				}
			}
		}

		private static void ProcessDestroys(bool all)
		{
			foreach (KeyValuePair<Object, float> entry in pendingDestroys.ToArray())
			{
				if (all || entry.Value <= Time.time)
				{
					pendingDestroys.Remove(entry);
					if (entry.Key)
					{
						entry.Key.DestroyNow();
					}
				}
			}
		}

		// Legacy animations and particles move on with game time.
		private static void TickEngineComponents()
		{
			foreach (GameObject go in AllObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (Component c in go.components.ToArray())
				{
					if (c is Animation a && a.enabled)
					{
						a.Tick(Time.deltaTime);
					}
					else if (c is ParticleEmitter p)
					{
						p.Tick(Time.deltaTime);
					}
				}
			}
		}

		// A level load: every root object not kept by DontDestroyOnLoad goes, then the level's content comes.
		private static void ProcessLevelLoad()
		{
			if (pendingLevel == null)
			{
				return;
			}
			Application.loadedLevelName = pendingLevel;
			pendingLevel = null;
			foreach (GameObject go in AllObjects())
			{
				if (go.transform.parent == null && !go.keepOnLoad)
				{
					go.DestroyNow();
				}
			}
			LevelFile.Build(Application.loadedLevelName);
			SceneFiles.Load(Application.loadedLevelName);
			if (pendingLevelOperation != null)
			{
				pendingLevelOperation.isDone = true;
				pendingLevelOperation = null;
			}
		}

		// Each enabled camera "renders" (nothing is drawn): the scripts on its object get OnPreRender before and OnPostRender after.
		private static void RenderCameras()
		{
			List<MonoBehaviour> scripts = ActiveScripts();
			foreach (Camera camera in scripts.Select(mb => mb.gameObject).Distinct().Select(go => go.GetComponent<Camera>()).Where(c => c != null && c.enabled).ToList())
			{
				foreach (string message in new[] { "OnPreRender", "OnPostRender" })
				{
					foreach (MonoBehaviour mb in scripts.Where(s => s.gameObject == camera.gameObject && s.enabled))
					{
						CallMessage(mb, message);
					}
				}
			}
		}

		// One frame: input and the GUI pass of its first press, time, Start, FixedUpdate, Update, coroutines, LateUpdate, GUI passes, end of frame.
		internal static void RunFrame()
		{
			WWW.WaitForPending();
			Input.BeginFrame();
			GUI.RunPasses(ActiveScripts().Where(mb => HasMessage(mb, "OnGUI")).ToList(), true);
			Time.frameCount++;
			// Each frame advances by the fixed FrameStep, even for realtimeSinceStartup, unlike
			// the engine, where realtimeSinceStartup follows the wall clock and frame times vary.
			Time.unscaledDelta = Time.FrameStep;
			Time.realtimeSinceStartup += Time.FrameStep;
			Time.time += Time.deltaTime;

			StartNewScripts();
			fixedTimeDebt += Math.Min(Time.deltaTime, Time.maximumDeltaTime);
			Time.inFixedUpdate = true;
			while (Time.fixedDeltaTime > 0f && fixedTimeDebt >= Time.fixedDeltaTime)
			{
				fixedTimeDebt -= Time.fixedDeltaTime;
				CallOnActive("FixedUpdate");
			}
			Time.inFixedUpdate = false;
			CallOnActive("Update");
			StepCoroutines(false);
			TickEngineComponents();
			CallOnActive("LateUpdate");
			RenderCameras();
			// Objects given to Destroy go here, after LateUpdate and the cameras' OnPreRender and
			// OnPostRender; the engine destroys them after Update but before rendering.
			ProcessDestroys(false);
			GUI.RunPasses(ActiveScripts().Where(mb => HasMessage(mb, "OnGUI")).ToList(), false);
			StepCoroutines(true);
			ProcessDestroys(false);
			ProcessLevelLoad();
		}
	}
}
