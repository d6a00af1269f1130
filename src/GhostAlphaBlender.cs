using UnityEngine;

/// <summary>
/// Marks the ghost blending component of a skier scene; the avatar editor only switches it off.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class GhostAlphaBlender : MonoBehaviour
{
}
