// Stand-in for the Unity engine: a level's content. A loaded level builds the objects its placeholder file
// Assets/Levels/<level>.txt lists; a level without a file has no content.
// One object a line: "path [x y z [rx ry rz [sx sy sz]]] [: Component ...]" (local position, Euler angles,
// scale; "A/B" is child B of A, made once and reused; components by type name; "UnityEngine.Animation=a,b"
// gives the animation empty one-second clips of those names, where the art would be).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	internal static class LevelFile
	{
		internal static void Build(string level)
		{
			string file = Path.Combine(PlayerLoopHost.AssetsRoot, "Levels", level + ".txt");
			if (!File.Exists(file))
			{
				return;
			}
			Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
				{
					continue;
				}
				string[] halves = line.Split(':');
				string[] words = halves[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				float[] n = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
				GameObject go = Make(made, words[0]);
				if (n.Length >= 3)
				{
					go.transform.localPosition = new Vector3(n[0], n[1], n[2]);
				}
				if (n.Length >= 6)
				{
					go.transform.localRotation = Quaternion.AngleAxis(n[4], new Vector3(0f, 1f, 0f)) * Quaternion.AngleAxis(n[3], new Vector3(1f, 0f, 0f)) * Quaternion.AngleAxis(n[5], new Vector3(0f, 0f, 1f));
				}
				if (n.Length >= 9)
				{
					go.transform.localScale = new Vector3(n[6], n[7], n[8]);
				}
				if (halves.Length > 1)
				{
					foreach (string token in halves[1].Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
					{
						string[] parts = token.Split('=');
						string typeName = parts[0];
						Type type = FindType(typeName);
						if (type == null)
						{
							Debug.LogError("level " + level + ": no component type " + typeName);
							continue;
						}
						Component added = go.AddComponent(type);
						if (parts.Length > 1 && added is Animation animation)
						{
							foreach (string clip in parts[1].Split(','))
							{
								animation.AddPlaceholderClip(clip);
							}
						}
					}
				}
			}
		}

		private static GameObject Make(Dictionary<string, GameObject> made, string path)
		{
			GameObject go;
			if (made.TryGetValue(path, out go))
			{
				return go;
			}
			int slash = path.LastIndexOf('/');
			go = new GameObject(slash < 0 ? path : path.Substring(slash + 1));
			if (slash >= 0)
			{
				go.transform.parent = Make(made, path.Substring(0, slash)).transform;
			}
			made[path] = go;
			return go;
		}

		private static Type FindType(string name)
		{
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type type = assembly.GetType(name, false);
				if (type != null && typeof(Component).IsAssignableFrom(type))
				{
					return type;
				}
			}
			return null;
		}
	}
}
