/*
 * Base for the driving control schemes, holding the per-frame throttle, touch steering and
 * keyboard steering outputs plus brake and throttle touch regions. Update clears the outputs and
 * applies auto-acceleration. TouchControllerBase.Update then routes control either through
 * ProcessTouches, where HandleTouch and ReleaseTouch feed the regions, or through
 * UpdateKeyboardInput. Subclasses size the regions and add their own steering.
 */
namespace Controls
{
    using UnityEngine;

    public class DriveControls : TouchControllerBase
    {
        protected bool autoAccelerate;
        protected TouchRegion brakeRegion;
        protected TouchRegion throttleRegion;
        protected float steering;
        protected float keyboardSteer;
        protected float throttle;

        public DriveControls(string name, bool autoAccelerate) : base(name)
        {
            this.autoAccelerate = autoAccelerate;
            // Both regions start with an empty rectangle, so they catch no new touch until a
            // subclass sets their bounds.
            this.brakeRegion = new TouchRegion("Brake", new Rect(0f, 0f, 0f, 0f));
            this.throttleRegion = new TouchRegion("Throttle", new Rect(0f, 0f, 0f, 0f));
        }

        public bool AutoAccelerate
        {
            get
            {
                return this.autoAccelerate;
            }
        }

        public TouchRegion BrakeRegion
        {
            get
            {
                return this.brakeRegion;
            }
        }

        public TouchRegion ThrottleRegion
        {
            get
            {
                return this.throttleRegion;
            }
        }

        public float Steering
        {
            get
            {
                return this.steering;
            }
        }

        public float KeyboardSteer
        {
            get
            {
                return this.keyboardSteer;
            }
        }

        public float Throttle
        {
            get
            {
                return this.throttle;
            }
        }

        /// <summary>
        /// Frees whichever region the lifted finger held; Release does nothing in a region that
        /// finger does not own.
        /// </summary>
        protected override void ReleaseTouch(int fingerId)
        {
            base.ReleaseTouch(fingerId);
            this.brakeRegion.Release(fingerId);
            this.throttleRegion.Release(fingerId);
        }

        public override void Update()
        {
            // Outputs are rebuilt every frame, so a released control falls back to zero, except
            // throttle, which auto-acceleration sets to 1.
            this.throttle = 0f;
            this.steering = 0f;
            this.keyboardSteer = 0f;
            if (this.autoAccelerate)
            {
                this.throttle = 1f;
            }
            base.Update();
        }

        protected override void UpdateKeyboardInput()
        {
            this.keyboardSteer = 0f;
            // Left wins over right when both are held, and throttle prefers up over down. The
            // throttle assignment replaces the auto-acceleration value, so with no key held
            // throttle is 0.
            if (UnityEngine.Input.GetKey(KeyCode.LeftArrow))
            {
                this.keyboardSteer = -1f;
            }
            else if (UnityEngine.Input.GetKey(KeyCode.RightArrow))
            {
                this.keyboardSteer = 1f;
            }
            this.throttle = (UnityEngine.Input.GetKey(KeyCode.UpArrow) ? 1f : (UnityEngine.Input.GetKey(KeyCode.DownArrow) ? -1f : 0f));
        }

        protected override void ProcessTouches()
        {
            base.ProcessTouches();
            // Brake takes priority over throttle; with neither region held, throttle keeps the
            // value set in Update.
            if (this.brakeRegion.IsActive)
            {
                this.throttle = -1f;
            }
            else if (this.throttleRegion.IsActive)
            {
                this.throttle = 1f;
            }
        }

        protected override void HandleTouch(Touch touch)
        {
            base.HandleTouch(touch);
            this.brakeRegion.TryTouch(touch);
            this.throttleRegion.TryTouch(touch);
        }

        public virtual void LoadSettings()
        {
        }

        public virtual bool SaveSettings()
        {
            return false;
        }

        public virtual void ApplyLayout(HudInputView layout)
        {
        }
    }
}
