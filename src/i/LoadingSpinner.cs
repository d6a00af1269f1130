using Magic.Gui.Unity.Controls;
using UnityEngine;

namespace i
{
	/// <summary>
	/// The busy indicator: shows its image while running and turns it at a steady rate (Angle, in
	/// degrees, for the drawing); stopping hides the image.
	/// </summary>
	public class LoadingSpinner
	{
		private const float DegreesPerSecond = 360f;

		private bool running;

		public LoadingSpinner(Image image)
		{
			this.Image = image;
		}

		public Image Image { get; set; }

		public float Angle { get; private set; }

		public void Start()
		{
			this.running = true;
			this.Angle = 0f;
			if (this.Image != null)
			{
				this.Image.Visible = true;
			}
		}

		public void Update()
		{
			if (this.running)
			{
				this.Angle = (this.Angle + LoadingSpinner.DegreesPerSecond * Time.deltaTime) % 360f;
			}
		}

		public void Stop()
		{
			this.running = false;
			if (this.Image != null)
			{
				this.Image.Visible = false;
			}
		}

		public void a()
		{
			this.Stop();
		}
	}
}
