using System.Collections.Generic;
using System.Xml.Serialization;

namespace Magic.Game.Common.Profile
{
	/// <summary>
	/// The data a profile keeps only on this device (ghosts, duel replays, pending tournaments),
	/// matched to the online profile by nickname; the default one belongs to the default profile.
	/// </summary>
	[XmlType("OfflineProfile")]
	public class XmlOfflineProfile
	{
		[XmlAttribute]
		public string Nickname = string.Empty;

		[XmlAttribute("Default")]
		public bool IsDefault;

		[XmlIgnore]
		public bool IsDefaultProfile
		{
			get { return IsDefault; }
		}
	}

	/// <summary>All offline profiles of the device (OfflineProfileManager's config).</summary>
	[XmlType("OfflineProfiles")]
	public class XmlOfflineProfiles : XmlSection
	{
		public List<XmlOfflineProfile> ProfilList = new List<XmlOfflineProfile>();

		public XmlOfflineProfile DefaultProfile;
	}
}
