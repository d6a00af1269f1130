/*
 * Configures mini modes per track, for both XML and protobuf. Arcade item lists and time attack
 * bonus items are each grouped under a track name, and one time attack penalty factor applies
 * throughout.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using ProtoBuf;

[ProtoContract(Name="j")]
[XmlType("GameMiniModes")]
public class XmlGameMiniModes : XmlSection
{	
	[ProtoMember(1)]
    public List<ArcadeInfo> Arcade;

	[ProtoMember(2)]
	public List<TimeAttackInfo> TimeAttack;
	
	[ProtoMember(3)]
	public float TimeAttackPenaltyFactor;
	
	[ProtoContract]
	public class ArcadeInfo
	{
		/// <summary>
		/// Protobuf identifies fields by these tags, not by declaration order, so TrackName is tag
		/// 2 here. The tags must stay as they are for stored data to read back.
		/// </summary>
		[XmlAttribute()]
		[ProtoMember(2)]
		public string TrackName;
		
		[ProtoMember(1)]
		public List<ArcadeItem> ArcadeItems = new List<ArcadeItem>();
	}
	
	[ProtoContract]
	public class ArcadeItem
	{
		[XmlAttribute()]
		[ProtoMember(1)]
		public float Dist;

		[XmlAttribute()]
		[ProtoMember(2)]
		public int MysteryType;

		[XmlAttribute()]
		[ProtoMember(3)]
		public float Offset;

		[XmlAttribute()]
		[ProtoMember(4)]
		public float Oscillate;
		
		[XmlAttribute()]
		[ProtoMember(5)]
		public int Type;
	}
	
	[ProtoContract]
	public class TimeAttackInfo
	{
		[XmlAttribute()]
		[ProtoMember(2)]
		public string TrackName;
		
		[ProtoMember(1)]
		public List<TimeAttackItem> TimeAttackItems = new List<TimeAttackItem>();
	}
	
	[ProtoContract]
	public class TimeAttackItem
	{
		[XmlAttribute()]
		[ProtoMember(1)]
		public float BonusTime;
	}
}
