/*
 * Holds the parallel mode switch and the ordered game mode list that XmlGameEdition reads for its
 * mode queries.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using ProtoBuf;

[ProtoContract]
[XmlType("GameModeSettings")]
public class XmlGameModeSettings
{
	[ProtoMember(1)]
	[XmlAttribute()]
	public bool ParallelMode;

	[XmlArray()]
	[XmlArrayItem("GameMode")]
	[ProtoMember(2)]
	public List<Magic.Game.Common.User.GameMode> GameModes = new List<Magic.Game.Common.User.GameMode>();
}
