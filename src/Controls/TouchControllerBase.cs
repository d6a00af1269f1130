/*
 * Shared base for the touch controllers. Each frame it picks touch or keyboard input, then passes
 * each touch to HandleTouch, or to ReleaseTouch when the touch has ended or been canceled.
 */
namespace Controls
{
    using System;
    using UnityEngine;

    public class TouchControllerBase : ICloneable
    {
        public string controlName;
        protected float touchZoneHeight;

        public TouchControllerBase(string name)
        {
            // Touch zones reach up to 80% of the screen height as measured when the controller is
            // built.
            this.touchZoneHeight = ((float) UnityEngine.Screen.height) * 0.8f;
            this.controlName = name;
        }

        public object Clone()
        {
            // MemberwiseClone is shallow, so a clone shares reference fields such as touch regions
            // with the original.
            return base.MemberwiseClone();
        }

        protected virtual void ReleaseTouch(int fingerId)
        {
        }

        public virtual void Update()
        {
            // Touch input is used on iPhone and Android, or on any platform when the aiH toggle is
            // enabled; otherwise keyboard input is read.
            if (Client.Logger.IsEnabled(RuntimeFlags.FeatureToggles.aiH) || (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer) || (UnityEngine.Application.platform == RuntimePlatform.Android))
            {
                this.ProcessTouches();
            }
            else
            {
                this.UpdateKeyboardInput();
            }
        }

        protected virtual void UpdateKeyboardInput()
        {
        }

        protected virtual void ProcessTouches()
        {
            for (int i = 0; i < RootNode.TouchInputs.Length; i++)
            {
                Touch touch = RootNode.TouchInputs[i];
                int fingerId = touch.fingerId;
                if ((touch.phase != TouchPhase.Ended) && (touch.phase != TouchPhase.Canceled))
                {
                    this.HandleTouch(touch);
                }
                else
                {
                    this.ReleaseTouch(fingerId);
                }
            }
        }

        protected virtual void HandleTouch(Touch touch)
        {
        }
    }
}
