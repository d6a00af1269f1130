namespace J
{
	/// <summary>
	/// Brake of one axle: turns the brake pedal into a brake torque.
	/// </summary>
	public class Ju
	{
		/// <summary>This brake acts on the rear axle.</summary>
		public bool BDK { get; set; }

		private JV settings;

		public void A(JV brakeSettings)
		{
			settings = brakeSettings;
		}

		/// <summary>Brake torque (positive) for a pedal of 0 to 1.</summary>
		public float A(float pedal, float deltaTime)
		{
			if (settings == null)
			{
				return 0f;
			}
			return pedal * (BDK ? settings.RearTorque : settings.FrontTorque);
		}
	}
}
