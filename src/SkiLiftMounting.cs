using UnityEngine;

[AddComponentMenu("SC16/SkiLift/SkiLiftMounting")]
[ObfuscatorSkipMonoBehaviour]
public class SkiLiftMounting : MonoBehaviour
{
    public Transform[] MountingElements;
    public float MountingElementsRotation = 0f;
    [SerializeField, HideInInspector]
    private float _MountingElementsLastRotation = 0f;

    /// <summary>
    /// Only the change since the last validation is applied, so editing the value rotates elements
    /// by the difference instead of compounding the full angle. The last value is serialized,
    /// so it is kept across a reload.
    /// </summary>
    public void OnValidate()
    {
        float deltaRotation = MountingElementsRotation - _MountingElementsLastRotation;
        foreach (Transform mountingElement in MountingElements)
        {
            mountingElement.localRotation = mountingElement.localRotation * Quaternion.AngleAxis(deltaRotation, Vector3.right);
        }

        _MountingElementsLastRotation = MountingElementsRotation;
    }
}
