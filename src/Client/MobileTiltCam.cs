using UnityEngine;

namespace Client
{
    /// <summary>
    /// Rolls the camera it sits on with the sideways tilt of the device while Enabled; turned off,
    /// the camera is level again.
    /// </summary>
    public class MobileTiltCam : MonoBehaviour
    {
        public float MaxRollAngle = 20f;

        public bool Enabled { get; set; }

        public void LateUpdate()
        {
            float roll = this.Enabled ? -Mathf.Clamp(Input.acceleration.x, -1f, 1f) * this.MaxRollAngle : 0f;
            base.transform.localRotation = Quaternion.AngleAxis(roll, Vector3.forward);
        }
    }
}
