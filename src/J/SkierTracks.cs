namespace J
{
	/// <summary>
	/// The two ski marks a skier leaves in the snow: their strength (alpha) per ski, whether drawing
	/// is paused, and a running fade-out.
	/// </summary>
	public class SkierTracks
	{
		public float AlphaLeft { get; set; }
		public float AlphaRight { get; set; }
		public bool Paused { get; set; }

		/// <summary>Seconds the current fade-out lasts; 0 when not fading.</summary>
		public float FadeDuration { get; private set; }

		public void FadeOut(float seconds)
		{
			FadeDuration = seconds;
		}

		/// <summary>Starts a new mark: stops any fade, and with clearLeft / clearRight sets that ski's alpha to 0.</summary>
		public void Restart(bool clearLeft, bool clearRight)
		{
			FadeDuration = 0f;
			if (clearLeft)
			{
				AlphaLeft = 0f;
			}
			if (clearRight)
			{
				AlphaRight = 0f;
			}
		}
	}
}
