namespace J
{
	/// <summary>
	/// Brake settings: the full brake torque on each wheel of the front and of the rear axle.
	/// </summary>
	public class JV
	{
		public float FrontTorque = 2500f;
		public float RearTorque = 1500f;
	}
}
