using UnityEngine;


/// <summary>
/// SkiLiftTower
/// </summary>
[AddComponentMenu("SC16/SkiLift/SkiLiftTowerConfig")]
[ObfuscatorSkipMonoBehaviour]
public class SkiLiftTowerConfig : MonoBehaviour
{
    /// <summary>
    /// Order matches the RopeHandles array indices used by the properties below.
    /// </summary>
    public enum RopeHandleIndex
    {
        LeftStart,
        RightStart,
        LeftEnd,
        RightEnd,

    }

    public Transform TowerHeightJoint;

    public const int NUM_ROPE_HANDLES = 4;

    public float Height = 0;

    public const float DEFAULT_SIDE_OFFSET = 0.4f;
    public const float DEFAULT_VERTICAL_OFFSET = 0.5f;
    public const float DEFAULT_DIRECTION_OFFSET = 0.35f;
    /// <summary>
    /// Local offsets: start handles at positive z, end handles at negative z, left at negative x.
    /// </summary>
    public Vector3[] RopeHandles = new Vector3[] { new Vector3(-DEFAULT_SIDE_OFFSET, DEFAULT_VERTICAL_OFFSET, DEFAULT_DIRECTION_OFFSET),
                                                           new Vector3( DEFAULT_SIDE_OFFSET, DEFAULT_VERTICAL_OFFSET, DEFAULT_DIRECTION_OFFSET),
                                                           new Vector3(-DEFAULT_SIDE_OFFSET, DEFAULT_VERTICAL_OFFSET, -DEFAULT_DIRECTION_OFFSET),
                                                           new Vector3( DEFAULT_SIDE_OFFSET, DEFAULT_VERTICAL_OFFSET, -DEFAULT_DIRECTION_OFFSET) };

    /// <summary>
    /// Left starting point of the rope
    /// </summary>
    public Vector3 LeftStartRopeHandle { get { return RopeHandles[0]; } set { RopeHandles[0] = value; } }

    /// <summary>
    /// Right starting point of the rope
    /// </summary>
    public Vector3 RightStartRopeHandle { get { return RopeHandles[1]; } set { RopeHandles[1] = value; } }

    /// <summary>
    /// Left end point of the rope
    /// </summary>
    public Vector3 LeftEndRopeHandle { get { return RopeHandles[2]; } set { RopeHandles[2] = value; } }

    /// <summary>
    /// Right end point of the rope
    /// </summary>
    public Vector3 RightEndRopeHandle { get { return RopeHandles[3]; } set { RopeHandles[3] = value; } }

    /// <summary>
    /// Left starting point of the rope in worldspace
    /// </summary>
    public Vector3 LeftStartRopeHandleWorld
    {
        get { return transform.TransformPoint(LeftStartRopeHandle); }
    }

    /// <summary>
    /// Right starting point of the rope in worldspace
    /// </summary>
    public Vector3 RightStartRopeHandleWorld
    {
        get { return transform.TransformPoint(RightStartRopeHandle); }
    }

    /// <summary>
    /// Left end point of the rope in worldspace
    /// </summary>
    public Vector3 LeftEndRopeHandleWorld
    {
        get { return transform.TransformPoint(LeftEndRopeHandle); }
    }

    /// <summary>
    /// Right end point of the rope in worldspace
    /// </summary>
    public Vector3 RightEndRopeHandleWorld
    {
        get { return transform.TransformPoint(RightEndRopeHandle); }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(LeftEndRopeHandleWorld, LeftStartRopeHandleWorld);
        Gizmos.DrawLine(RightEndRopeHandleWorld, RightStartRopeHandleWorld);
    }

    /// <summary>
    /// Measured in local space, so tower scale is ignored even though world points are used
    /// elsewhere.
    /// </summary>
    public float LeftRopeLength()
    {
        return (LeftStartRopeHandle - LeftEndRopeHandle).magnitude;
    }

    public float RightRopeLength()
    {
        return (RightStartRopeHandle - RightEndRopeHandle).magnitude;
    }

    /// <summary>
    /// Moves from the start handle toward the end handle in world space; position is a distance in
    /// world units.
    /// </summary>
    public Vector3 GetLeftPointAlong(float position, ref Vector3 tangent)
    {
        tangent = (LeftEndRopeHandleWorld - LeftStartRopeHandleWorld).normalized;
        return LeftStartRopeHandleWorld + tangent * position;
    }

    public Vector3 GetRightPointAlong(float position, ref Vector3 tangent)
    {
        tangent = (RightEndRopeHandleWorld - RightStartRopeHandleWorld).normalized;
        return RightStartRopeHandleWorld + tangent * position;
    }
}
