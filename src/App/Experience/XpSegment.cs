/*
 * Widens an image by Speed times the elapsed value on each Update after Start, until it reaches
 * TargetWidth. At that point the width is set to the target exactly, updates stop, and OnComplete
 * fires once.
 */
using System;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace App.Experience
{
    public class XpSegment
    {
        private Image image;
        private bool running;
        public Action OnComplete;
        public float TargetWidth;
        public float Speed;
        public float cW { set { Speed = value; } }
        public Action cV { set { OnComplete = value; } }

        public XpSegment (Image image, float num)
        {
            running = false;
            TargetWidth = num;
            this.image = image;
        }

        public void Start()
        {
            image.Frozen = true;
            running = true;
        }

        public void Update(float elapsed)
        {
            if (!running)
            {
                return;
            }
            float num = Speed * elapsed;
            // An overshooting step is clamped, e.g. width 95 plus 10 with target 100 becomes 100.
            if (image.GetFrame().width + num >= TargetWidth)
            {
                image.SetWidght(TargetWidth);
                running = false;
                if (OnComplete != null)
                {
                    OnComplete();
                }
            }
            else
            {
                image.SetWidght(image.GetFrame().width + num);
            }
        }
    }
}
