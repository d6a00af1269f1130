using Magic.Game.Common.User;
using UnityEngine;

namespace Physics
{
	/// <summary>
	/// The ski sound of one skier: it plays while the skier is on the run and stops on a crash or
	/// at the finish. Refresh sets it again, e.g. after the app was in the background.
	/// </summary>
	public class SkierSound
	{
		private readonly Skier skier;
		private readonly ScriptSoundGroup[] groups;

		public SkierSound( Skier skier, GameObject model )
		{
			this.skier = skier;
			groups = model.GetComponentsInChildren<ScriptSoundGroup>();
		}

		public void Refresh()
		{
			bool playing = !skier.IsFinished() && !skier.IsCrashing
				&& ( skier.GetStatus() == ISkier.SkierStatus.STARTING || skier.GetStatus() == ISkier.SkierStatus.RACING );

			foreach ( ScriptSoundGroup group in groups )
			{
				if ( playing )
				{
					group.Start();
				}
				else
				{
					group.Stop();
				}
			}
		}
	}
}
