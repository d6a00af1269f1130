/*
 * Empty marker component that tags the gondola containers which ClearGondolas may remove.
 */
using UnityEngine;

[AddComponentMenu("SC16/SkiLift/SkiLiftGondolaConfig")]
[ObfuscatorSkipMonoBehaviour]
public class SkiLiftGondolaConfig : MonoBehaviour
{
}
