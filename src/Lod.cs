using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Level of detail: of the objects in LodRoot (most detailed first) only the one for the camera's
/// distance is shown, switching at the Distances. Switching runs while Lod.Enabled is set,
/// against CameraTransform (or the main camera when that is null).
/// </summary>
public class Lod : MonoBehaviour
{
	public static bool Enabled = true;

	public static Transform CameraTransform;

	public List<GameObject> LodRoot = new List<GameObject>();

	/// <summary>Distance from which each next LodRoot entry is shown.</summary>
	public List<float> Distances = new List<float>();

	public void LateUpdate()
	{
		if (!Enabled || LodRoot.Count == 0)
		{
			return;
		}
		Transform eye = CameraTransform;
		if (eye == null && Camera.main != null)
		{
			eye = Camera.main.transform;
		}
		if (eye == null)
		{
			return;
		}
		float distance = (eye.position - transform.position).magnitude;
		int level = 0;
		while (level < Distances.Count && level < LodRoot.Count - 1 && distance >= Distances[level])
		{
			level++;
		}
		for (int i = 0; i < LodRoot.Count; i++)
		{
			if (LodRoot[i] != null)
			{
				LodRoot[i].SetActive(i == level);
			}
		}
	}
}
