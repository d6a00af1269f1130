/*
 * Rowdy variant with crash threshold 0.4 that never crashes on gates, treats gate pairs as
 * complete, and only records the sample time on update.
 */
namespace Controls
{
	public class RowdyMode : MiniMode
	{
		public RowdyMode ()
		{
			this.crashThreshold = 0.4;
		}
		
		public override bool IsFlagCrashEnabled ()
		{
			return false;
		}
		
		public override bool CheckFlagPairs ()
		{
			return true;
		}
		
		public override void Update ()
		{
			this.UpdateLastSample ();
		}
		
		public override double GetPredictedTime ()
		{
			return this.gameState.trackSpline.a (this.gameState.GetHeading (), false);
		}
	}
}
