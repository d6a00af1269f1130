using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain data holder listing collision objects for a track.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class TrackSetup : MonoBehaviour {
	
	public List<GameObject> ObstacleCollision = new List<GameObject>();
	public List<GameObject> TrackCollision = new List<GameObject>();		// list of activated gameobject to collide with
	public List<GameObject> TrackCollisionUnity = new List<GameObject>();	// list of all unity gameobject considered track (not to be activated)
}
