/*
 * Extreme variant that scales the track's trick, jump and speed settings by a skill factor, which
 * Reset adjusts from vertical speed and from how many resets the simulation stayed active.
 */
using Pipes;
using Ghosts;

namespace Controls
{
	public class ExtremeMode : MiniMode
	{
		private const double JumpWeight = 0.10000000149011612;
		private double skillFactor = 1.0;
		private int activeFrames;
		private double skillLimit = 1.0;
		
		public ExtremeMode ()
		{
		}
		
		public override void Reset ()
		{
			base.Reset ();
			double verticalSpeed = this.gameState.GetVerticalSpeed ();
			double change = 0.000999999992549419 - verticalSpeed * 0.0020000000949949026 * ExtremeMode.JumpWeight;
			if (!this.gameState.IsSimulationActive ())
			{
				if (this.activeFrames > 0)
				{
					change -= this.activeFrames * 0.001f;
					this.skillLimit = MathUtil.e (0.30000001192092896, this.skillLimit - this.activeFrames * 0.0001f);
					this.activeFrames = 0;
				}
			}
			else
			{
				this.activeFrames++;
			}
			this.skillLimit = MathUtil.e (0.30000001192092896, this.skillLimit - verticalSpeed * 9.999999747378752e-06);
			this.skillFactor = MathUtil.A (this.skillFactor + change, 0.0, this.skillLimit);
		}
		
		public override void Update ()
		{
			base.Update ();
			double trickWeight = 0.5;
			double jumpWeight = ExtremeMode.JumpWeight;
			double speedWeight = 0.800000011920929;
			SkiSettings track = this.gameState.qt.GetTrack ();
			// Each setting is the track value times (1 - w + skillFactor * w), with w equal to 0.5
			// for trick, 0.1 for jump and 0.8 for speed. A skillFactor of 1 keeps the track
			// values; a skillFactor of 0 gives 50, 90 and 20 percent.
			this.skiSettings.Trick = (int)((double)track.Trick * (1.0 - trickWeight + this.skillFactor * trickWeight));
			this.skiSettings.Jump = (int)((double)track.Jump * (1.0 - jumpWeight + this.skillFactor * jumpWeight));
			this.skiSettings.Speed = (int)((double)track.Speed * (1.0 - speedWeight + this.skillFactor * speedWeight));
			this.SetTimeUpdated (true);
		}
	}
}
