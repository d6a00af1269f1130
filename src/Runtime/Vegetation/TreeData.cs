/*
 * Turns text lines of the form name,x/y/z,x/y/z/w,x/y/z into tree records holding a position, a
 * rotation quaternion and a scale, and keeps them in a list on a ScriptableObject asset.
 * InitializeFromString splits the text on newlines and passes each line to
 * TreeInstance.FromString. That method returns null for lines with the wrong field counts, so
 * those lines are dropped.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using Runtime.Vegetation;

namespace Runtime.Vegetation
{
	[ObfuscatorSkipTypeName]
	[ObfuscatorSkipType( Fields=true, Properties=true, Methods=true )]
	public class TreeData : ScriptableObject
	{
		[System.Serializable]
		[ObfuscatorSkipFields]
		public class TreeInstance
		{
			public string Name;
			public Vector3 Position;
			public Quaternion Rotation;
			public Vector3 Scale;
			public Color Shade;
			public float Priority;
			
			/// <summary>
			/// Example: "oak,1/2/3,0/0/0/1,1/1/1" gives position (1,2,3), the identity rotation and
			/// unit scale. If there are not exactly four comma fields, or a field has the wrong
			/// slash count, the line is logged and the result is null.
			/// </summary>
			public static TreeInstance FromString(string data)
			{
				var t = new TreeInstance();
				var parts = data.Split(',');
				if (parts.Length != 4)
				{
					Debug.Log("could not parse instance string "+data);
					return null;
				}
				
				t.Name = parts[0];
				
				var pos = parts[1].Split('/');
				var rot = parts[2].Split('/');
				var scale = parts[3].Split('/');
				
				if ((pos.Length != 3) || (rot.Length != 4) || (scale.Length != 3))
				{
					Debug.Log("could not parse instance string "+data);
					return null;
				}
				
				// float.Parse uses the invariant culture and throws on malformed numbers; only the
				// part counts are checked.
				t.Position = new Vector3( float.Parse(pos[0], CultureInfo.InvariantCulture), float.Parse(pos[1], CultureInfo.InvariantCulture), float.Parse(pos[2], CultureInfo.InvariantCulture) );
				t.Rotation = new Quaternion( float.Parse(rot[0], CultureInfo.InvariantCulture), float.Parse(rot[1], CultureInfo.InvariantCulture), float.Parse(rot[2], CultureInfo.InvariantCulture), float.Parse(rot[3], CultureInfo.InvariantCulture) );
				t.Scale = new Vector3( float.Parse(scale[0], CultureInfo.InvariantCulture), float.Parse(scale[1], CultureInfo.InvariantCulture), float.Parse(scale[2], CultureInfo.InvariantCulture) );
				
				// Shade is a random grey from 0.7 to 1.0 and Priority a random value from 0.1 to
				// 1, so parsing the same line twice gives different values for these two.
				var s = 0.7f + UnityEngine.Random.Range(0f, 0.3f);
				t.Shade = new Color(s,s,s,1f);
				
				t.Priority = UnityEngine.Random.Range(0.1f, 1f);
				return t;
			}
		}
		
		public List<TreeInstance> TreeInstances;
		
		/// <summary>
		/// With clear set to false, newly parsed instances are appended after the existing ones.
		/// Empty or trailing lines fail the field count, are logged and are skipped.
		/// </summary>
		public void InitializeFromString( string data, bool clear=true )
		{
			if (TreeInstances == null)
			{
				TreeInstances = new List<TreeInstance>();
			}
			
			if (clear)
			{
				TreeInstances.Clear();
			}
				
			var lines = data.Split('\n');

			foreach (var line in lines)
			{
				var instance = TreeInstance.FromString(line);
				if (instance == null)
				{
					continue;
				}
				
				TreeInstances.Add(instance);
			}
			
			Debug.Log("created "+TreeInstances.Count +" trees");
		}
	}
}
