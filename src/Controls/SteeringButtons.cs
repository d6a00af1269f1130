/*
 * Drives with three touch zones, always auto-accelerating: left steers left, middle brakes, right
 * steers right. Touch steering is written to keyboardSteer, which DriveControls clears each frame,
 * so it lasts only while a finger stays on a side zone.
 */
namespace Controls
{
    using UnityEngine;

    public class SteeringButtons : DriveControls
    {
        private TouchRegion leftRegion;
        private TouchRegion rightRegion;

        public SteeringButtons(string name) : base(name, true)
        {
            this.leftRegion = new TouchRegion("Left", new Rect(0f, 0f, ((float) Screen.width) * 0.25f, base.touchZoneHeight));
            this.brakeRegion.bounds = new Rect(((float) Screen.width) * 0.25f, 0f, ((float) Screen.width) * 0.5f, base.touchZoneHeight);
            // Its width exceeds the space left on screen, so in practice it reaches from three
            // quarters of the width to the right edge.
            this.rightRegion = new TouchRegion("Right", new Rect(((float) Screen.width) * 0.75f, 0f, (float) Screen.width, base.touchZoneHeight));
        }

        /// <summary>
        /// These hide the base properties; AutoAccelerate returns the left region and BrakeRegion
        /// the right one.
        /// </summary>
        public new TouchRegion AutoAccelerate
        {
            get
            {
                return this.leftRegion;
            }
        }

        public new TouchRegion BrakeRegion
        {
            get
            {
                return this.rightRegion;
            }
        }

        protected override void ReleaseTouch(int fingerId)
        {
            base.ReleaseTouch(fingerId);
            this.rightRegion.Release(fingerId);
            this.leftRegion.Release(fingerId);
        }

        protected override void HandleTouch(Touch touch)
        {
            base.HandleTouch(touch);
            // Left is tried first; a touch claimed by the left region is not offered to the right
            // one.
            if (this.leftRegion.TryTouch(touch))
            {
                this.keyboardSteer = -1f;
            }
            else if (this.rightRegion.TryTouch(touch))
            {
                this.keyboardSteer = 1f;
            }
        }
    }
}
