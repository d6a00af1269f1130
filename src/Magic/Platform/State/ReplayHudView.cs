using UnityEngine;

namespace Magic.Platform.State
{
	/// <summary>The replay HUD: the step buttons and the playback speed label ("HudReplaySpeed").</summary>
	public class ReplayHudView : HudSchemeView
	{
		public readonly ReplayButtons Buttons;

		public readonly GUIText TextSpeed;

		public ReplayHudView(ReplayButtons buttons)
		{
			this.Buttons = buttons;
			this.AddTexture(buttons.Name + "Next");
			this.AddTexture(buttons.Name + "Previous");
			this.TextSpeed = this.AddText("HudReplaySpeed");
		}
	}
}
