using Magic.Platform.State;
using UnityEngine;

namespace Controls
{
	/// <summary>The HUD of the pad schemes: the thumb pad ("HudPad"), whose width the wheel steers by.</summary>
	public class PadHudView : HudSchemeView
	{
		protected readonly DriveControls controls;

		private readonly GUITexture pad;

		public PadHudView(DriveControls controls)
		{
			this.controls = controls;
			this.pad = this.AddTexture("HudPad");
		}

		/// <summary>The thumb pad.</summary>
		public GUITexture a()
		{
			return this.pad;
		}
	}
}
