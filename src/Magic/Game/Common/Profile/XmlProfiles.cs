/*
 * Holds the profile list, the current profile number and a default profile, for both XML and
 * protobuf serialization.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

namespace Magic.Game.Common.Profile
{
	#region Class Definitions

	[XmlTypeAttribute("Profiles")]
	[ProtoContract(Name="e")]
	public class XmlProfiles : XmlSection {
		/// <summary>
		/// The ProtoMember tags must stay fixed, because stored protobuf data is matched by tag
		/// number.
		/// </summary>
		[XmlAttribute("CurrentProfile")]
		[ProtoMember(1)]
		public int CurrentProfile = 0;

		[ProtoMember(2)]
		public List<XmlProfile> ProfilList = new List<XmlProfile>();

		[ProtoMember(3)]
		public XmlProfile DefaultProfile;
	}

	#endregion
}
