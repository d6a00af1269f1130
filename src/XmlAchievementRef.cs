/*
 * Achievement reference with name, XP, stage (default Alps) and weather id, stored as XML
 * attributes under fixed protobuf member numbers.
 */
using System.Xml.Serialization;
using ProtoBuf;
using Magic.Game.Common.User;
using App.Ui;

[ProtoContract]
[XmlType("AchRef")]
public class XmlAchievementRef
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Name;
	
	[ProtoMember(2)]
	[XmlAttribute]
	public int Xp;
	
	[ProtoMember(3)]
	[XmlAttribute]
	public AchievementLevel Stage = AchievementLevel.Alps;
	
	[ProtoMember(4)]
	[XmlAttribute]
	public int WeatherId;
}
