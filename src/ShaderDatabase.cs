/*
 * Shows every distinct material in this object's whole hierarchy on its own cube in front of the
 * main camera, and removes those cubes on request. CreatePreviews climbs to the topmost ancestor,
 * collects the materials of every renderer below it, and needs exactly one enabled camera tagged
 * MainCamera before it creates anything.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ObfuscatorSkipMonoBehaviour]
public class ShaderDatabase : MonoBehaviour
{
	/// <summary>
	/// Holds the cubes made by the last CreatePreviews call; DestroyPreviews destroys them.
	/// </summary>
	GameObject[] attachedPlayablity = null;
	
	public void DestroyPreviews()
	{
		if(attachedPlayablity != null)
		{
			foreach(GameObject go in attachedPlayablity)
			{
				GameObject.Destroy (go);
			}
		}
	}
	
	public void CreatePreviews()
	{
		GameObject parent = gameObject;
		while (parent.transform.parent != null)
		{
			parent = parent.transform.parent.gameObject;
		}

		Renderer[] allRenderers = parent.GetComponentsInChildren<Renderer>();

		if (allRenderers == null || allRenderers.Length == 0)
		{
			Client.Logger.Error ("There are no Renderers in/below " + gameObject.name, gameObject);
			return;
		}

		List<Material> materials = new List<Material>();
		foreach (Renderer r in allRenderers)
		{
			foreach (Material mat in r.sharedMaterials)
			{
				// Contains keeps one entry per material, however many renderers share it.
				if (!materials.Contains(mat))
					materials.Add(mat);
			}
		}

		if (materials.Count == 0)
			return;

		GameObject[] cameras = GameObject.FindGameObjectsWithTag("MainCamera");
		if (cameras == null || cameras.Length == 0)
		{
			Client.Logger.Error ("No MainCamera found", null);
			return;
		}

		if (cameras.Length > 1)
		{
			Client.Logger.Error("More than one MainCamera found!", null);
			return;
		}

		Camera cam = cameras[0].GetComponent<Camera>();
		if (cam == null)
		{
			Client.Logger.Error("GameObject tagged as MainCamera has no camera", cameras[0]);
			return;
		}

		if (!cam.enabled)
		{
			Client.Logger.Error("MainCamera is disabled", cameras[0]);
			return;
		}

		attachedPlayablity = new GameObject[materials.Count];
		for (int i = 0; i < materials.Count; i++)
		{
			attachedPlayablity[i] = GameObject.CreatePrimitive(PrimitiveType.Cube);
			attachedPlayablity[i].transform.parent = cameras[0].transform;
			attachedPlayablity[i].transform.localPosition = Vector3.zero;
			Vector3 pos = attachedPlayablity[i].transform.localPosition;
			// Cubes hang under the camera along its local z at 4 units plus 0.5 per material, so
			// the third one sits at 5.0.
			pos.z += 4.0f + i * 0.5f;
			attachedPlayablity[i].transform.localPosition = pos;
			attachedPlayablity[i].GetComponent<Renderer>().material = materials[i];
		}
	}
}
