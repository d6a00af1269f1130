using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

/// <summary> Part of the <see cref="XmlAppData"/> for achievements</summary>
[ProtoContract(Name = @"g")]
[XmlType("AppSectionAchievements")]
public class XmlAppSectionAchievements : XmlSection
{
	[ProtoMember(1), XmlArray]
	public XmlAppTriggeredAchievementGroup[] TriggeredGroups;

	/// <summary>
	/// Returns all achievements from all groups that are not excluded
	/// </summary>
	public List<XmlAppTriggeredAchievement> GetAllTriggered()
	{
		List<XmlAppTriggeredAchievement> res = new List<XmlAppTriggeredAchievement>();
		if (TriggeredGroups != null)
		{
			foreach (XmlAppTriggeredAchievementGroup group in TriggeredGroups)
			{
				if (group.IsExcluded() || group.Triggereds == null)
					continue;
				res.AddRange(group.Triggereds);
			}
			
		}
		return res;
	}

	/// <summary> Return a triggered achievement by its id </summary>
	/// <param name="id">Id of achievement set in configuration</param>
	public XmlAppTriggeredAchievement GetTriggered(int id)
	{
		XmlAppTriggeredAchievement result;
		if (TriggeredGroups != null)
		{
			foreach (XmlAppTriggeredAchievementGroup group in TriggeredGroups)
			{
				if (group.Triggereds != null)
				{
					// Ids are compared as text, so "7" matches 7 but "07" does not.
					result = group.Triggereds.FirstOrDefault(k => k.Id.Equals(id.ToString()));
					if (result != null)
					{
						return result;
					}
				}
			}

		}
		return null;
	}

}

/// <summary>
/// Part of XmlAppSectionAchievements, group of achievements 
/// </summary>
[ProtoContract]
[XmlType("TriggeredGroup")]
public class XmlAppTriggeredAchievementGroup
{
	[ProtoMember(1), XmlAttribute]
	public string Name = string.Empty;
	[ProtoMember(2), XmlArray]
	public XmlAppTriggeredAchievement[] Triggereds;
	[ProtoMember(3), XmlAttribute]
	public string ExcludedEdition = string.Empty;

	/// <summary>
	/// Check if this group is excluded from achievements
	/// </summary>
	/// <returns>True if this is excluded, false if not or unsure</returns>
	public bool IsExcluded()
	{
		var edition = State.Get<GameArgumentsBase>().Edition.Id;
		return ExcludedEdition.Contains(edition);
	}
}

[XmlType("Triggered")]
[ProtoContract]
public class XmlAppTriggeredAchievement
{
	[ProtoMember(1), XmlAttribute]
    public string Icon;

    [ProtoMember(2), XmlAttribute]
    public string Id;

	[ProtoMember(8, IsRequired = false), XmlAttribute]
	public XmlDictServerSync.MergePolicy MergePolicy;

    [ProtoMember(3), XmlAttribute]
    public string Name;

    [ProtoMember(4), XmlAttribute]
    public int TriggerAtValue;

	[ProtoMember(5), XmlAttribute]
	public string Class;

	[ProtoMember(6), XmlAttribute]
	public bool DontSendToServer = false;

	[ProtoMember(7), XmlAttribute]
	public int WeatherId = -1;
}
