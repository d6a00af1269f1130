/*
 * Steers with a thumb dragged sideways in the left half of the screen, while the right half
 * handles brake and throttle. The constructor converts a fixed physical drag of 0.86 inches into a
 * fraction of screen width. It uses the reported dpi or, when that is zero, a dpi derived from the
 * device's diagonal in the hardware config. HandleTouch records where the thumb touched down and
 * maps later horizontal offset from that point to steering between -1 and 1.
 */
namespace Controls
{
    using UnityEngine;

    public class SteeringWheel : DriveControls
    {
        public float thumbWidth;
        private TouchRegion ThumbSlider;
        private float normalizedDragWidth;
        public Vector2 thumbOrigin = Vector2.zero;
        private float fullDragInInches = 0.86f;
        private float maxBarTravelInPixels = 200f;

        public SteeringWheel(string name, bool autoAccelerate) : base(name, autoAccelerate)
        {
            this.ThumbSlider = new TouchRegion("Thumb", new Rect(0f, 0f, ((float) Screen.width) * 0.5f, base.touchZoneHeight));
            float dpi = UnityEngine.Screen.dpi;
            if (dpi == 0f)
            {
                XmlAppSectionDeviceHardware hardware = BuildConfiguration.AppConfigStore.GetSection<XmlAppSectionDeviceHardware>();
                XmlHardwareDevice device = hardware.GetDevice(Client.DeviceInfo.GetDeviceModel());
                if (device != null)
                {
                    float diagonal = device.Diagonal;
                    Vector2 vector = new Vector2((float) Screen.width, (float) Screen.height);
                    float magnitude = vector.magnitude;
                    // Pixel diagonal over inch diagonal: 1920x1080 on a 5-inch screen gives about
                    // 2203 / 5 ≈ 440 dpi, so full travel is about 379 pixels, or 379 / 1920 ≈
                    // 0.197 of the width.
                    dpi = magnitude / diagonal;
                    this.maxBarTravelInPixels = this.fullDragInInches * dpi;
                }
            }
            else
            {
                this.maxBarTravelInPixels = this.fullDragInInches * dpi;
            }
            this.normalizedDragWidth = this.maxBarTravelInPixels / ((float) Screen.width);
            if (this.autoAccelerate)
            {
                this.brakeRegion.bounds = new Rect(((float) Screen.width) * 0.5f, 0f, ((float) Screen.width) * 0.5f, base.touchZoneHeight);
            }
            else
            {
                // Without auto-acceleration the right half is split: throttle takes the band from
                // y 0 to 35% of the zone, and brake takes the rest above it.
                this.brakeRegion.bounds = new Rect(((float) Screen.width) * 0.5f, base.touchZoneHeight * 0.35f, ((float) Screen.width) * 0.5f, base.touchZoneHeight * 0.65f);
                this.throttleRegion.bounds = new Rect(((float) Screen.width) * 0.5f, 0f, ((float) Screen.width) * 0.5f, base.touchZoneHeight * 0.35f);
            }
        }

        public new TouchRegion AutoAccelerate
        {
            get
            {
                return this.ThumbSlider;
            }
        }

        protected override void ReleaseTouch(int fingerId)
        {
            base.ReleaseTouch(fingerId);
            this.ThumbSlider.Release(fingerId);
        }

        public override void ApplyLayout(HudInputView layout)
        {
            // Only a PadHudView changes thumbWidth; other layouts leave it as it was.
            if ((layout != null) && (layout is PadHudView))
            {
                this.thumbWidth = ((PadHudView) layout).a().pixelInset.width;
            }
        }

        protected override void HandleTouch(Touch touch)
        {
            base.HandleTouch(touch);
            Vector2 position = touch.position;
            if (this.ThumbSlider.TryTouch(touch))
            {
                // The clamp only affects the origin stored on Began; steering below reads the
                // region's unclamped normalized position.
                if (position.x < (this.thumbWidth * 0.5f))
                {
                    position.x = this.thumbWidth * 0.5f;
                }
                if (touch.phase == TouchPhase.Began)
                {
                    this.thumbOrigin = position;
                    this.thumbOrigin.x /= (float) Screen.width;
                    this.thumbOrigin.y /= (float) Screen.height;
                }
                else
                {
                    float num = this.normalizedDragWidth * 0.5f;
                    float num2 = this.ThumbSlider.normalizedPosition.x - this.thumbOrigin.x;
                    // Offset is measured in half drag widths. The power 1.5 is taken on the
                    // absolute value and the sign restored, since a negative base would give NaN.
                    // With a drag width of 0.2, an offset of 0.05 gives 0.5^1.5 ≈ 0.35, and -0.15
                    // gives about -1.84, clamped to -1.
                    float num3 = num2 / num;
                    bool flag = num3 < 0f;
                    int num4 = !flag ? 1 : -1;
                    num3 = Mathf.Pow(num3 * num4, 1.5f) * ((!flag) ? 1 : -1);
                    float num5 = (num3 > 1f) ? 1f : num3;
                    num3 = (num5 < -1f) ? -1f : num5;
                    this.steering = num3;
                }
            }
        }
    }
}
