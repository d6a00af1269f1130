using UnityEngine;

/// <summary>A blob shadow: keeps its object under Target, Height above the target's feet.</summary>
public class ShadowBlobCaster : MonoBehaviour
{
	public Transform Target;

	public float Height = 0.05f;

	public void LateUpdate()
	{
		if (Target != null)
		{
			Vector3 position = Target.position;
			transform.position = new Vector3(position.x, position.y + Height, position.z);
		}
	}
}
