/*
 * Ice variant with difficulty 3.0 that lowers each positive speed-map sample by 0.25.
 */
using Pipes;

namespace Controls
{
	public class IceMode : MiniMode
	{
		public IceMode ()
		{
			this.difficulty = 3.0;
		}
		
		public override double SampleSpeed ()
		{
			double speed = base.SampleSpeed ();
			if (speed > 0.0)
			{
				speed = MathUtil.e (0.0, speed - 0.25);
			}
			return speed;
		}
	}
}
