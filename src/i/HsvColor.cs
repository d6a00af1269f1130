/*
 * Holds a color as hue, saturation, brightness and alpha, with hue stored as a fraction of a full
 * turn from 0 to 1, and converts it to and from Unity's Color. FromRgb and ToRgb are the
 * conversion pair, the Color constructor and ToColor wrap them, and Lerp blends two values along
 * the shorter way round the hue circle.
 */
using UnityEngine;

namespace i
{
    /// <summary> Color in hue, saturation, brightness and alpha. </summary>
    public class HsvColor
    {
        public float Alpha;
        public float Brightness;
        /// <summary>
        /// Fraction of a turn, so 0.5 means 180 degrees.
        /// </summary>
        public float Hue;
        public float Saturation;

        /// <summary> Creates a color from hue, saturation, brightness and alpha. </summary>
        public HsvColor(float h, float s, float v, float a)
        {
            this.Hue = h;
            this.Saturation = s;
            this.Brightness = v;
            this.Alpha = a;
        }

        /// <summary> Creates an opaque color from hue, saturation and brightness. </summary>
        public HsvColor(float h, float s, float v)
        {
            this.Hue = h;
            this.Saturation = s;
            this.Brightness = v;
            this.Alpha = 1;
        }

        /// <summary> Creates a color from an RGB color. </summary>
        public HsvColor(Color rgb)
        {
            // Copies every field of the converted value, alpha included.
            HsvColor tween = HsvColor.FromRgb(rgb);
            this.Hue = tween.Hue;
            this.Saturation = tween.Saturation;
            this.Brightness = tween.Brightness;
            this.Alpha = tween.Alpha;
        }

        /// <summary> Overriden tostring to print HSV </summary>
        public override string ToString()
        {
            // Alpha is not printed.
            return "H:" + this.Hue + " S:" + this.Saturation + " B:" + this.Brightness;
        }

        public static HsvColor FromRgb(Color c)
        {
            HsvColor hsb = new HsvColor(0, 0, 0, c.a);

            float red = c.r;
            float green = c.g;
            float blue = c.b;

            float max = Mathf.Max(red, Mathf.Max(green, blue));

            // Black returns hue, saturation and brightness 0 with its alpha kept, which also
            // avoids dividing by a zero max below.
            if (max <= 0) return hsb;

            float min = Mathf.Min(red, Mathf.Min(green, blue));
            float range = max - min;

            if (max > min)
            {
                // Hue is found from the largest channel: (1, 0.5, 0) has red largest and green
                // above blue, giving 30 degrees, which is stored as 30/360, about 0.083.
                if (green == max)
                {
                    hsb.Hue = ((blue - red) / range) * 60.0f + 120.0f;
                }
                else if (blue == max)
                {
                    hsb.Hue = ((red - green) / range) * 60.0f + 240.0f;
                }
                else if (blue > green)
                {
                    // (1, 0, 0.5) gives -30 + 360 = 330 degrees.
                    hsb.Hue = ((green - blue) / range) * 60.0f + 360.0f;
                }
                else
                {
                    hsb.Hue = ((green - blue) / range) * 60.0f;
                }

                if (hsb.Hue < 0) hsb.Hue = hsb.Hue + 360.0f;
            }
            else
            {
                // Grays have equal channels and get hue 0.
                hsb.Hue = 0;
            }

            hsb.Hue *= 1.0f / 360.0f;
            // Saturation is the spread divided by the largest channel; (1, 0.5, 0) gives 1.
            hsb.Saturation = (range / max) * 1.0f;
            hsb.Brightness = max;

            return hsb;
        }

        public static HsvColor Lerp(HsvColor a, HsvColor b, float t)
        {
            // LerpAngle takes the shorter way: from 324 to 36 degrees at t 0.5 it gives 360, kept
            // as hue 1.0, the same angle as 0.
            float h = Mathf.LerpAngle(a.Hue * 360, b.Hue * 360, t);

            while (h < 0f) h += 360f;
            while (h > 360f) h -= 360f;

            return new HsvColor(h / 360f, Mathf.Lerp(a.Saturation, b.Saturation, t), Mathf.Lerp(a.Brightness, b.Brightness, t), Mathf.Lerp(a.Alpha, b.Alpha, t));
        }

        public static Color ToRgb(HsvColor tween)
        {
            float red = tween.Brightness;
            float green = tween.Brightness;
            float blue = tween.Brightness;

            // Zero saturation gives a gray at the brightness, whatever the hue.
            if (tween.Saturation != 0)
            {
                float max = tween.Brightness;
                float dif = tween.Brightness * tween.Saturation;
                float min = tween.Brightness - dif;

                float h = tween.Hue * 360.0f;

                // Each 60-degree sector fixes one channel at max and one at min and ramps the
                // third; hue 30/360 with saturation and brightness 1 gives (1, 0.5, 0), undoing
                // the FromRgb example.
                if (h < 60.0f)
                {
                    red = max;
                    green = h * dif / 60.0f + min;
                    blue = min;
                }
                else if (h < 120.0f)
                {
                    red = -(h - 120.0f) * dif / 60.0f + min;
                    green = max;
                    blue = min;
                }
                else if (h < 180.0f)
                {
                    red = min;
                    green = max;
                    blue = (h - 120.0f) * dif / 60.0f + min;
                }
                else if (h < 240.0f)
                {
                    red = min;
                    green = -(h - 240.0f) * dif / 60.0f + min;
                    blue = max;
                }
                else if (h < 300.0f)
                {
                    red = (h - 240.0f) * dif / 60.0f + min;
                    green = min;
                    blue = max;
                }
                else if (h <= 360.0f)
                {
                    red = max;
                    green = min;
                    blue = -(h - 360.0f) * dif / 60.0f + min;
                }
                else
                {
                    // A hue above 1 falls through to black.
                    red = 0.0f;
                    green = 0.0f;
                    blue = 0.0f;
                }
            }

            // Channels are clamped to 0..1; alpha is passed through unclamped.
            return new Color(Mathf.Clamp01(red), Mathf.Clamp01(green), Mathf.Clamp01(blue), tween.Alpha);
        }

        public Color ToColor()
        {
            return HsvColor.ToRgb(this);
        }
    }
}
