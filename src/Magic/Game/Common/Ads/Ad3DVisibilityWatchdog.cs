/*
 * Forwards a renderer's visibility changes to its AdLocation3D during play, and unregisters from
 * it on destroy.
 */
using UnityEngine;

namespace Magic.Game.Common.Ads
{
    [ExecuteInEditMode, ObfuscatorSkipMonoBehaviour]
    public class Ad3DVisibilityWatchdog : MonoBehaviour
    {
        public AdLocation3D AdLocation;

        public void OnBecameVisible()
        {
            // ExecuteInEditMode makes Unity send these callbacks in the editor too, so the
            // forwarding is limited to play mode.
            if (Application.isPlaying)
            {
                this.AdLocation.A();
            }
        }

        public void OnBecameInvisible()
        {
            if (Application.isPlaying)
            {
                this.AdLocation.a();
            }
        }

        public void OnDestroy()
        {
            this.Detach();
        }

        private void Detach()
        {
            if (this.AdLocation != null)
            {
                this.AdLocation.a(this);
                this.AdLocation = null;
            }
        }

    }
}
