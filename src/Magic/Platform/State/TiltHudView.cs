using Controls;

namespace Magic.Platform.State
{
	/// <summary>The HUD of the tilt schemes: the tilt indicator ("HudTilt").</summary>
	public class TiltHudView : HudSchemeView
	{
		protected readonly DriveControls controls;

		public TiltHudView(DriveControls controls)
		{
			this.controls = controls;
			this.AddTexture("HudTilt");
		}
	}
}
