using UnityEngine;

/// <summary>
/// A camera that follows Target from Offset (in the target's frame), easing in at Smoothing per
/// second. Pause stops it; Reset puts it straight at its place behind the target; B(seconds)
/// holds it where it is for that long (e.g. to show a missed gate while the skier moves on).
/// </summary>
public class TargetCameraBase : MonoBehaviour
{
	public Transform Target;

	public Vector3 Offset = new Vector3(0f, 2f, -5f);

	public float Smoothing = 5f;

	public bool Pause { get; set; }

	private float holdTime;

	public void LateUpdate()
	{
		if (Pause || Target == null)
		{
			return;
		}
		if (holdTime > 0f)
		{
			holdTime -= Time.deltaTime;
			Look();
			return;
		}
		float t = Mathf.Clamp01(Smoothing * Time.deltaTime);
		transform.position = Vector3.Lerp(transform.position, Goal(), t);
		Look();
	}

	/// <summary>Places the camera at once at its place behind the target.</summary>
	public void Reset()
	{
		holdTime = 0f;
		if (Target != null)
		{
			transform.position = Goal();
			Look();
		}
	}

	/// <summary>Keeps the camera where it is (looking at the target) for the given seconds.</summary>
	public void B(float seconds)
	{
		holdTime = seconds;
	}

	private void Look()
	{
		if (Target.position != transform.position)
		{
			transform.rotation = Quaternion.LookRotation(Target.position - transform.position);
		}
	}

	private Vector3 Goal()
	{
		return Target.position + Target.rotation * Offset;
	}
}
