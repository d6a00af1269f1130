/*
 * Tracks one finger's hold on a screen rectangle and that finger's latest position, in pixels and
 * as a fraction of screen size. An activeFingerId of -1 means the region is free; TryTouch claims
 * it or follows its owner, and Release or OnMouseUp frees it.
 */
namespace Controls
{
    using UnityEngine;

    public class TouchRegion
    {
        public int activeFingerId;
        public string name;
        public Vector2 normalizedPosition;
        public Rect bounds;
        public Vector2 screenPosition;

        public TouchRegion(string name, Rect bounds)
        {
            this.name = name;
            this.activeFingerId = -1;
            this.normalizedPosition = Vector2.zero;
            this.bounds = bounds;
        }

        public bool IsActive
        {
            get
            {
                return (this.activeFingerId > -1);
            }
        }

        public bool Release(int fingerId)
        {
            if (fingerId == this.activeFingerId)
            {
                this.activeFingerId = -1;
                return true;
            }
            return false;
        }

        public bool OnMouseDown(Vector2 mousePos)
        {
            if (this.bounds.Contains(mousePos))
            {
                // Mouse input claims the region as finger 0.
                this.activeFingerId = 0;
                this.screenPosition = mousePos;
                this.normalizedPosition = this.screenPosition;
                this.normalizedPosition.x /= (float) Screen.width;
                this.normalizedPosition.y /= (float) Screen.height;
                return true;
            }
            return false;
        }

        public bool OnMouseUp()
        {
            // Frees the region no matter which finger holds it.
            if (this.activeFingerId > -1)
            {
                this.activeFingerId = -1;
                return true;
            }
            return false;
        }

        public bool TryTouch(Touch touch)
        {
            // A free region is claimed only by a touch that begins inside its bounds. After that
            // the owning finger keeps the region and updates its position even outside the bounds,
            // and other fingers are refused until release.
            bool flag = ((touch.phase == TouchPhase.Began) && !this.IsActive && this.bounds.Contains(touch.position)) || (touch.fingerId == this.activeFingerId);
            if (flag)
            {
                this.activeFingerId = touch.fingerId;
                this.screenPosition = touch.position;
                this.normalizedPosition = this.screenPosition;
                this.normalizedPosition.x /= (float) Screen.width;
                this.normalizedPosition.y /= (float) Screen.height;
                return true;
            }
            return false;
        }
    }
}
