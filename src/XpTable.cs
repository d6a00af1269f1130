/*
 * XP tuning values loaded as XML and protobuf. LevelCap is read by XpBarController to blank the
 * next-level label.
 */
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("Xp"), ProtoContract(Name = "q")]
public class XpTable : XmlSection
{
	[ProtoMember(1)]
	[XmlElement("P")]
	public float XpMultiplier;

	[ProtoMember(2)]
	public float BonusFactor;

	[ProtoMember(3)]
	public int XpBasePerMin;

	[ProtoMember(4)]
	public int XpFlawlessFinish;

	[ProtoMember(5)]
	public int XpImproveBest;

	[ProtoMember(6)]
	public int XpImproveBestTraining;

	[ProtoMember(7)]
	public int XpWinDuel;

	[ProtoMember(8)]
	public int XpWinDuelHighlevel;

	[ProtoMember(9)]
	[XmlElement("K")]
	public int ExtraXp;

	[ProtoMember(10)]
	public int LevelCap;
}
