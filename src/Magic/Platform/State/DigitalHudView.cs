using Controls;

namespace Magic.Platform.State
{
	/// <summary>The HUD of the button scheme: the left and right buttons ("HudDigitalLeft", "HudDigitalRight").</summary>
	public class DigitalHudView : HudSchemeView
	{
		protected readonly DriveControls controls;

		public DigitalHudView(DriveControls controls)
		{
			this.controls = controls;
			this.AddTexture("HudDigitalLeft");
			this.AddTexture("HudDigitalRight");
		}
	}
}
