using Magic.Game.Common.Profile;

namespace Data.Models
{
	/// <summary>Posted when a profile part came from the server (after login).</summary>
	public class ProfileEvent
	{
		public Property ChangedType;

		/// <summary>The changed part as a number (0 is the appearance).</summary>
		public int aSU { get { return (int)this.ChangedType; } }
	}
}
