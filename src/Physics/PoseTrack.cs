using AchievementsAndAds;

namespace Physics
{
	/// <summary>
	/// The skier's pose track. Setting the position or the orientation alone places the skier
	/// (a jump, e.g. a beam or a snapshot restore) and marks the track as playing until the next
	/// frame rewinds it; setting both pushes a new step that frames blend towards.
	/// </summary>
	public class PoseTrack : KeyframeTrack
	{
		private bool jumped;

		public PoseTrack() : base( true )
		{
		}

		public new void Set( DoubleVector3 position )
		{
			base.Set( position );
			jumped = true;
		}

		public new void Set( Orientation orientation )
		{
			base.Set( orientation );
			jumped = true;
		}

		public new void Set( DoubleVector3 position, Orientation orientation )
		{
			Update( position, orientation );
		}

		/// <summary>True after a jump that the view has not caught up with yet.</summary>
		public bool IsPlaying()
		{
			return jumped;
		}

		public void Rewind()
		{
			jumped = false;
		}
	}
}
