/*
 * Fades HUD elements out over time and restores them. fadingElements maps each element to its
 * remaining fade seconds, and fadeDurations maps each element to the alpha it shows at full
 * strength. StartFade puts an element on a one-second timer. Update measures frame time from
 * Client.Logger.GetTime, lowers alpha in step with the time left and deactivates the element when
 * the time runs out. StopFade and Reset bring elements back to full alpha and active.
 */
namespace Controls
{
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public partial class ElementFader
    {
        protected const float DefaultFadeSeconds = 3f;
        protected const float UnitFadeTime = 1f;
        private float lastFrameTime;
        protected float deltaTime;
        protected Dictionary<GUIElement, float> fadingElements;
        protected Dictionary<GUIElement, float> fadeDurations;
        protected ModeGameRace raceMode;

        public ElementFader()
        {
            // -1 marks that no frame has been timed yet, so Update measures its first delta as
            // zero.
            this.lastFrameTime = this.deltaTime = -1f;
            this.fadingElements = new Dictionary<GUIElement, float>();
            this.raceMode = State.ar<ModeGameRace>();
            this.fadeDurations = new Dictionary<GUIElement, float>();
        }

        /// <summary>
        /// Works in normalized screen units: a 100-pixel-wide texture on a 1000-pixel screen has a
        /// half width of 0.05, so a center.x of 0.02 is moved to 0.05.
        /// </summary>
        protected void ClampToScreen(GUITexture guiTexture, ref Vector2 center)
        {
            float f = (((float) guiTexture.pixelInset.width) * 0.5f) / ((float) Screen.width);
            float num2 = (((float) guiTexture.pixelInset.height) * 0.5f) / ((float) Screen.height);
            if ((center.x - f) < 0f)
            {
                center.x = f;
            }
            else if ((center.x + f) > 1f)
            {
                center.x = 1f - f;
            }
            if ((center.y - num2) < 0f)
            {
                center.y = num2;
            }
            else if ((center.y + num2) > 1f)
            {
                center.y = 1f - num2;
            }
        }

        protected void ScaleTexture(GUITexture element, float newScale, float originalScale)
        {
            if (element != null)
            {
                // Scale is capped at 1 and the inset is centered on the element's position: a 0.6
                // scale on a 200-pixel texture gives a 120-pixel inset starting at -60.
                float num = element.texture.width * ((newScale <= 1f) ? newScale : 1f);
                float num2 = element.texture.height * ((newScale <= 1f) ? newScale : 1f);
                element.pixelInset = new Rect(-num * 0.5f, -num2 * 0.5f, num, num2);
            }
        }

        protected void ScaleTextureSoft(GUITexture element, float newScale, float maxConfigurableScale)
        {
            if (element != null)
            {
                float f = newScale;
                // Growth above 1 is halved, so a scale of 2 draws at 1.5, while scales up to 1
                // apply unchanged.
                if (newScale > 1f)
                {
                    float num2 = newScale - 1f;
                    num2 *= 0.5f;
                    f = 1f + num2;
                }
                float num3 = element.texture.width * f;
                float num4 = element.texture.height * f;
                element.pixelInset = new Rect(-num3 * 0.5f, -num4 * 0.5f, num3, num4);
            }
        }

        public virtual void ProcessFrame()
        {
        }

        public void Reset()
        {
            this.lastFrameTime = this.deltaTime = -1f;
            // Every element with a stored alpha is reactivated and set to that alpha, including
            // elements that had already faded out and been deactivated.
            foreach (KeyValuePair<GUIElement, float> pair in this.fadeDurations)
            {
                pair.Key.gameObject.SetActive(true);
                this.SetElementAlpha(pair.Key, pair.Value);
            }
            this.fadingElements.Clear();
        }

        public virtual void OnFadeStep(float scale, float alpha)
        {
        }

        protected void SetElementAlpha(GUIElement element, float newAlpha)
        {
            if (element is GUITexture)
            {
                GUITexture texture = element as GUITexture;
                Color color = texture.color;
                color.a = newAlpha;
                texture.color = color;
            }
            else if (element is GUIText)
            {
                GUIText text = element as GUIText;
                Color color2 = text.material.color;
                color2.a = newAlpha;
                text.material.color = color2;
            }
        }

        protected void StartFade(GUIElement element)
        {
            float num;
            // An element already fading has its timer reset to one second; it does not get a
            // second entry.
            if (this.fadingElements.TryGetValue(element, out num))
            {
                this.fadingElements[element] = 1f;
            }
            else
            {
                this.fadingElements.Add(element, 1f);
            }
        }

        protected void StopFade(GUIElement element)
        {
            // Throws if the element has no stored alpha in fadeDurations.
            float element2 = this.fadeDurations[element];
            this.SetElementAlpha(element, element2);
            element.gameObject.SetActive(true);
            this.fadingElements.Remove(element);
        }

        public virtual bool Update()
        {
            if (this.lastFrameTime < 0f)
            {
                this.lastFrameTime = Client.Logger.GetTime();
            }
            // Time is sampled even while paused, so paused time is not counted in the next delta.
            this.deltaTime = Client.Logger.GetTime() - this.lastFrameTime;
            this.lastFrameTime = Client.Logger.GetTime();
            if (this.raceMode.IsPaused)
            {
                return false;
            }
            for (int i = 0; i < this.fadingElements.Count; i++)
            {
                KeyValuePair<GUIElement, float> pair = this.fadingElements.ElementAt<KeyValuePair<GUIElement, float>>(i);
                float num2 = this.fadingElements[pair.Key] - this.deltaTime;
                if (num2 <= 0f)
                {
                    // Deactivates and removes the finished element, and steps the index back
                    // because Count has dropped by one.
                    pair.Key.gameObject.SetActive(false);
                    i--;
                    this.fadingElements.Remove(pair.Key);
                    continue;
                }
                float num3 = this.fadeDurations[pair.Key];
                // Alpha falls linearly over UnitFadeTime: a full alpha of 0.8 with 0.25 s left
                // gives 0.2.
                float num4 = num2 / 1f;
                this.SetElementAlpha(pair.Key, num3 * num4);
                this.fadingElements[pair.Key] = num2;
            }
            return true;
        }
    }
}
