/*
 * Draws a racing line as a ribbon of colored decal stripes on the scene's DecalMesh whose object
 * name is exactly "RacingLines (DecalMesh)", found once in Start. SetEndpoints feeds a left and a
 * right point into two keyframe tracks, UpdatePoints samples both at t, and ExtendStripe appends
 * that pair to the newest stripe. Nothing is drawn until Start has found the mesh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Client;

[ObfuscatorSkipMonoBehaviourAttribute]
public class RacingLine : MonoBehaviour
{
	public Color LineColor = new Color(1f, 0, 0, 0.5f); 
	public float LineWidth = 0.1f; 
	public Material Material;
	
	List<DecalStripe> stripes = new List<DecalStripe>();
	AchievementsAndAds.KeyframeTrack leftTrack = new AchievementsAndAds.KeyframeTrack(true);
	AchievementsAndAds.KeyframeTrack rightTrack = new AchievementsAndAds.KeyframeTrack(true);
	DecalMesh mesh;
	
	/// <summary>
	/// fixedRes becomes the stripe's IsVisible flag, which Reset checks to decide which stripes
	/// stay on the mesh.
	/// </summary>
	public void AddStripe (bool fixedRes = false, bool locked = false)  
	{
		if(mesh == null)
			return;
			
		int width = 50;
		int height = 50;
		
		float limitToAreaFactor = 0.5f;
		float projectDist = 10f;
		float forwardOffset = 2.0f;
		float maxTurnSpeed = 1.0f;
		bool setMaterial = false;
		bool IsDetach = true;
		
		bool projectStripe = false;
		
		DecalStripe newStripe = new DecalStripe(width, height, LineWidth, 
			limitToAreaFactor, projectDist, forwardOffset, 
			maxTurnSpeed, locked, setMaterial, IsDetach, projectStripe, false, false);	
		
		newStripe.IsVisible = fixedRes;
		stripes.Add(newStripe);
		mesh.AddDecal(newStripe);
	}
	
	public void OnDestroy()
	{
		Reset();
		mesh = null;
	}	
	
	public void UpdatePoints(float t)
	{
		UnityEngine.Vector3 worldLeft = leftTrack.CalculateSplineValue(t).AsVector3();
		UnityEngine.Vector3 worldRight = rightTrack.CalculateSplineValue(t).AsVector3();
		
		this.ExtendStripe(worldLeft, worldRight);
	}
	
	/// <summary>
	/// Removes the stripes whose IsVisible is false, or all of them when resetLocked is true, but
	/// still empties the whole list, so a stripe left on the mesh is no longer tracked here.
	/// </summary>
	public void Reset(bool resetLocked = false)
	{
		if(mesh != null)
		{
			foreach(DecalStripe stripe in stripes)
			{
				if (!stripe.IsVisible || resetLocked)
					mesh.RemoveDecal(stripe);
			}
		}
			
		stripes.Clear();
	}
	
	public void Start()
	{
		if (mesh == null)
		{
			DecalMesh[] meshes = GameObject.FindObjectsOfType(typeof(DecalMesh)) as DecalMesh[];
			
			if (meshes != null)
			{
				foreach(DecalMesh m in meshes)
				{
					if (m.gameObject.name.Equals("RacingLines (DecalMesh)"))
					{
						mesh = m;
						break;
					}
				}
			}

			if (mesh != null)
				mesh.GetComponent<Renderer>().material = Material;
		}
	}
	
	public void SetEndpoints(AchievementsAndAds.DoubleVector3 leftSpline,AchievementsAndAds.DoubleVector3 rightSpline)
	{
		AchievementsAndAds.Orientation dummy;
		dummy = new AchievementsAndAds.Orientation();
		
		leftTrack.Update(leftSpline, dummy);
		rightTrack.Update(rightSpline, dummy);
	}

	public void ExtendStripe(UnityEngine.Vector3 left, UnityEngine.Vector3 right)
    {		
		if(mesh == null)
			return;
			
		if(stripes.Count == 0)
		{
			AddStripe(false, false);
		}
		else
		if (stripes[stripes.Count-1].IsAlmostFull())
		{
			AddStripe(stripes[stripes.Count-1].IsVisible, true);
			DecalData current = stripes[stripes.Count-2];
			DecalData stripe = stripes[stripes.Count-1];
			
			stripe.CopyVertex(current, current.VertexCount-2);
		    stripe.CopyVertex(current, current.VertexCount-1);	
		}
		
		DecalStripe s = stripes[stripes.Count-1];
       	s.Update(left, right);

       	Color32 c = LineColor;
		s.SetColor(s.VertexCount-2, c);
      	s.SetColor(s.VertexCount-1, c);
	}
}
