/*
 * Moves its object along Spline at Speed world units per second. It shows an interpolated TestData
 * value as the height offset of a gizmo cube and as an on-screen label.
 */
using Runtime.Splines;
using UnityEngine;

[ObfuscatorSkipMonoBehaviourAttribute]
public class TestWalker : MonoBehaviour 
{
    public SplineSetup Spline;
    public float Speed = 5.0f;

    private float mCurrentDistance;
    private float mCurrentInterpolatedValue;
    private Vector3 mLastWalkPosition = Vector3.zero;

    private void Start()
    {
        mCurrentDistance = 0.0f;
        mLastWalkPosition = Spline.GetPositionConstantSpeed(0.0f);
    }

    private void Update()
    {
        // Distance is accumulated in world units and converted to a fraction below.
        mCurrentDistance += Time.deltaTime * Speed;
        if (Spline != null)
        {
            // The modulo wraps each lap: with ArcLength 20, distance 25 gives 25 / 20 = 1.25 and
            // 1.25 % 1 = 0.25.
            float currentT = mCurrentDistance;
            currentT = (currentT / Spline.ArcLength) % 1.0f;

            // demo/test custom data - interpolate for point where we are currently walking and get the value (modulate/multiply with another attribute for demo)
            var interpolated = Spline.GetInterpolatedCustomDataConstantSpeed<Runtime.Splines.CustomData.TestData>(currentT) as Runtime.Splines.CustomData.TestData.InterpolatedTestData;

            transform.position = Spline.GetPositionConstantSpeed(currentT);

            // can be null if not defined on every point
            if (interpolated != null)
            {
                // When data is missing, the previous value is kept, so the gizmo and label show
                // the last successful value.
                mCurrentInterpolatedValue = interpolated.InterpolatedValue;
            }
            else
            {
                Debug.Log("TestData component missing - could not get interpolated value");
            }

            mLastWalkPosition = transform.position;
        }
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawCube(transform.position + new Vector3(0.0f, mCurrentInterpolatedValue, 0.0f), new Vector3(0.3f, 0.3f, 0.3f));
    }

    public void OnGUI()
    {
        GUI.Label(new Rect(10, 10, 500, 20), "Interpolated Value: " + mCurrentInterpolatedValue);
    }
}
