/*
 * Pairs 3D tree prefabs with billboard materials by name. The part of one name before its last
 * underscore must be a prefix of the other name.
 */
using UnityEngine;
using System.Collections.Generic;
using Runtime.Vegetation;

[ObfuscatorSkipMonoBehaviour]
public class TreeRepo : MonoBehaviour
{
	public struct TreePair
	{
		public GameObject		Tree3D;
		public Material	Billboard;
	}
	
	public List<GameObject>	Trees3D;
	public List<Material>	TreesBillboard;
	
	
	/// <summary>
	/// Example: prefab "oak_3d" has base "oak" and pairs with the first billboard whose name starts
	/// with "oak". Prefabs with no match are left out, and a name without an underscore makes
	/// Substring throw.
	/// </summary>
	public List<TreePair> BuildTreePairs()
	{
		List<TreePair> ret = new List<TreePair>();

		foreach (var tree3d in Trees3D)
		{
			string treebasename3d = tree3d.name.Substring(0, tree3d.name.LastIndexOf('_'));
			
			foreach (var tree2d in TreesBillboard)
			{
				if (tree2d.name.StartsWith(treebasename3d))
				{
					var db = new TreePair();
					db.Tree3D = tree3d;
					db.Billboard = tree2d;
					ret.Add(db);
					break;
				}
			}
		}
		
		return ret;
	}

	/// <summary>
	/// Every billboard yields a pair, using the first prefab whose name starts with its base; when
	/// no prefab matches, Tree3D stays null.
	/// </summary>
	public List<TreePair> BuildBillboardPairs()
	{
		List<TreePair> ret = new List<TreePair>();

		foreach (var tree2d in TreesBillboard)
		{
			string treebasename = tree2d.name.Substring(0, tree2d.name.LastIndexOf('_'));
			bool found = false;
			
			foreach (var tree3d in Trees3D)
			{
				if (tree3d.name.StartsWith(treebasename))
				{
					var db = new TreePair();
					db.Tree3D = tree3d;
					db.Billboard = tree2d;
					found = true;
					ret.Add(db);
					break;
				}
			}
			
			if (!found)
			{
				// add the sprite instead
				TreePair db = new TreePair();
				db.Billboard = tree2d;
				ret.Add(db);
			}
		}

		return ret;
	}
}
