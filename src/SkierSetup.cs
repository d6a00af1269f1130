using UnityEngine;

/// <summary>
/// Root of a skier clone: its models, one per player model (gender); one is shown at a time.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class SkierSetup : MonoBehaviour
{
	public Transform[] Models = new Transform[0];
}
