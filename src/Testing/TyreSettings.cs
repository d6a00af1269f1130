/*
 * Tuning values for each tyre; Attach reads RelaxationLength, SlipStiffness, ContactWidth and
 * TyreCurve.
 */
using J;

namespace Testing
{
	public class TyreSettings
	{
		public float FrictionFactor;

		public float ContactWidth = 0.3f;

		public float RelaxationLength = 15f;

		public Jy TyreCurve = new Jy();

		public float SlipStiffness = 1.5f;

		public float DampingFactor = 0.3f;
	}
}
