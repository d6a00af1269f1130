/*
 * Turns device tilt into a steering value and lets the player scale how strongly tilt maps to
 * steering. The Sensitivity setter turns a 0 to 1 setting into a multiplier kept in static fields,
 * so every instance shares it. LoadSettings and SaveSettings move that setting through the current
 * profile's Controls under the control name plus "Sensitivity". Update lets DriveControls reset
 * outputs first, then overwrites steering from the accelerometer.
 */
namespace Controls
{
    using System;
    using UnityEngine;

    public class AccelerometerSteering : DriveControls
    {
        private const float SENSITIVITY_MAX = 4f;
        private const float SENSITIVITY_MIN = 0.5f;
        private static float accelMultiplier = 1f;
        private static float sensitivity = 0.5f;

        /// <summary>
        /// With auto-acceleration the brake zone spans the full width; otherwise brake takes the
        /// left half and throttle the right half, both up to touchZoneHeight.
        /// </summary>
        public AccelerometerSteering(string name, bool autoAccelerate) : base(name, autoAccelerate)
        {
            if (this.autoAccelerate)
            {
                this.brakeRegion.bounds = new Rect(0f, 0f, (float) Screen.width, base.touchZoneHeight);
            }
            else
            {
                this.brakeRegion.bounds = new Rect(0f, 0f, ((float) Screen.width) * 0.5f, base.touchZoneHeight);
                this.throttleRegion.bounds = new Rect(((float) Screen.width) * 0.5f, 0f, ((float) Screen.width) * 0.5f, base.touchZoneHeight);
            }
        }

        public float Sensitivity
        {
            // Maps the setting onto a multiplier in two pieces: 0 gives 0.5, 0.25 gives 0.75, 0.5
            // gives 1 and 1 gives 4. Mathf.Lerp clamps its t, so values outside 0 to 1 end at 0.5
            // or 4.
            set
            {
                sensitivity = value;
                if (value < 0.5f)
                {
                    float num = value * 2f;
                    accelMultiplier = Mathf.Lerp(0.5f, 1f, num);
                }
                else
                {
                    float t = (value - 0.5f) * 2f;
                    accelMultiplier = Mathf.Lerp(1f, 4f, t);
                }
            }
        }

        public new float AutoAccelerate
        {
            get
            {
                return sensitivity;
            }
        }

        public override void LoadSettings()
        {
            base.LoadSettings();
            XmlDictionary<string> controls = State.ar<ProfileManager>().CurrentProfile.Controls;
            string str = null;
            // A missing key falls back to 0.5, which gives a multiplier of 1; float.Parse throws
            // on text it cannot read.
            if (controls.TryGetValue(this.controlName + "Sensitivity", out str))
            {
                this.Sensitivity = float.Parse(str);
            }
            else
            {
                this.Sensitivity = 0.5f;
            }
        }

        public override bool SaveSettings()
        {
            bool flag;
            base.SaveSettings();
            XmlDictionary<string> controls = State.ar<ProfileManager>().CurrentProfile.Controls;
            string str = null;
            if (controls.TryGetValue(this.controlName + "Sensitivity", out str))
            {
                // Counts as changed when the stored text differs from the current value, or when
                // no value is stored.
                flag = !str.Equals(this.AutoAccelerate.ToString());
            }
            else
            {
                flag = true;
            }
            controls[this.controlName + "Sensitivity"] = this.AutoAccelerate.ToString();
            return flag;
        }

        public override void Update()
        {
            base.Update();
            // A tilt of 0.2 with multiplier 1 gives 0.4; with multiplier 4 it gives 1.6, which the
            // lines below cut to 1.
            this.steering = UnityEngine.Input.acceleration.x * 2f * accelMultiplier;
            float num = 0f;
            if (System.Math.Abs(this.steering) < num)
            {
                this.steering = 0f;
            }
            // With num at zero these two lines clamp steering to the range -1 to 1.
            this.steering = System.Math.Min(this.steering - num, 1f);
            this.steering = System.Math.Max(this.steering + num, -1f);
        }
    }
}
