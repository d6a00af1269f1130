using UnityEngine;

namespace Magic.Platform.State
{
	/// <summary>
	/// The replay's step buttons, HUD objects "&lt;name&gt;Next" and "&lt;name&gt;Previous"; Update
	/// tells which one a click of this frame hit.
	/// </summary>
	public class ReplayButtons
	{
		public readonly string Name;

		private bool nextPressed;

		private bool previousPressed;

		public ReplayButtons(string name)
		{
			this.Name = name;
		}

		/// <summary>Whether the next button was hit this frame.</summary>
		public bool mg
		{
			get { return this.nextPressed; }
		}

		/// <summary>Whether the previous button was hit this frame.</summary>
		public bool mH
		{
			get { return this.previousPressed; }
		}

		public void Update()
		{
			this.nextPressed = false;
			this.previousPressed = false;
			if (!Input.GetMouseButtonDown(0))
			{
				return;
			}
			Vector2 point = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			this.nextPressed = ReplayButtons.Hit(this.Name + "Next", point);
			this.previousPressed = !this.nextPressed && ReplayButtons.Hit(this.Name + "Previous", point);
		}

		private static bool Hit(string objectName, Vector2 point)
		{
			GameObject button = GameObject.Find(objectName);
			GUITexture texture = button != null ? button.GetComponentInChildren<GUITexture>() : null;
			return texture != null && button.activeInHierarchy && HudSchemeView.ScreenRect(texture).Contains(point);
		}
	}
}
