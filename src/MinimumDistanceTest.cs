using UnityEngine;
using Runtime.Splines;

/// <summary>
/// Draws a gizmo line from this object to the nearest point on the assigned spline.
/// </summary>
[ObfuscatorSkipMonoBehaviourAttribute]
public class MinimumDistanceTest : MonoBehaviour 
{
    public SplineSetup Spline;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

    public void OnDrawGizmos()
    {
        if (Spline != null)
        {
            Vector3 nearPos = Spline.FindClosestPointOnSpline(transform.position);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, nearPos);
        }
    }
}
