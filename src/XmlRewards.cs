/*
 * Reward configuration, serialized as XML and protobuf, that turns a level into a list of items.
 * GetRewards takes the level's fixed rewards, or the dynamic rewards when there are none. It
 * orders their definitions by points, expands each into items, and merges every coin entry "c"
 * into one, scaled by the app's coin multiplier. A definition whose item or category fails an
 * EconomyManager check is swapped for its replacement. Parameter definitions pick random items,
 * and grabbedItems keeps type-0 items from repeating within one lookup. Achievement rewards are
 * looked up separately by name and, in some cases, by stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("Rewards")]
[ProtoContract(Name = "r")]
public class XmlRewards : XmlSection
{
	/// <summary>
	/// The ProtoMember numbers are wire tags, so changing them breaks data serialized before the
	/// change.
	/// </summary>
	[ProtoMember(3)]
	[XmlArray]
	public List<XmlAchievementRef> Achievements = new List<XmlAchievementRef>();

	[ProtoMember(5)]
	[XmlArray]
	public List<XmlRewardAppSetting> AppSettings = new List<XmlRewardAppSetting>();

	[ProtoMember(4)]
	[XmlArray]
	public List<XmlRewardDefinition> Definitions = new List<XmlRewardDefinition>();

	[ProtoMember(1)]
	[XmlArray]
	public List<XmlRewardDefRef> DynamicRewards = new List<XmlRewardDefRef>();

	[ProtoMember(2)]
	[XmlArray]
	public List<XmlLevelReward> FixedRewards = new List<XmlLevelReward>();

	/// <summary>
	/// These are the items already picked during the current lookup. The list is cleared at the
	/// start of both GetFixedRewards and GetDynamicRewards.
	/// </summary>
	private List<XmlItemRef> grabbedItems = new List<XmlItemRef>();

	private Random random = new Random();

    public XmlAchievementRef GetAchievementReward(AchievementsAndAds.AchievementItem ach)
    {
        if (this.Achievements == null)
        {
            return null;
        }
        else
        {
            // When d() is true the match also needs the window's stage. Name matching always
            // ignores case.
            if (ach.Achievement.d())
            {
                return Enumerable.FirstOrDefault<XmlAchievementRef>(this.Achievements, (XmlAchievementRef k) => k.Name.Equals(ach.Achievement.B(), StringComparison.CurrentCultureIgnoreCase) && k.Stage == ach.Window.aPd);
            }

            return Enumerable.FirstOrDefault<XmlAchievementRef>(this.Achievements, (XmlAchievementRef k) => k.Name.Equals(ach.Achievement.B(), StringComparison.CurrentCultureIgnoreCase));
        }
    }

	public float GetCoinMultiplier()
	{
		// An exact product identifier match wins, then the "*" entry, and the default is 1.
		string productIdentifier = State.ar<ApplicationArguments>().Package.ProductIdentifier;
		XmlRewardAppSetting xmlRewardAppSetting = Enumerable.FirstOrDefault<XmlRewardAppSetting>(this.AppSettings, (XmlRewardAppSetting k) => k.Id.Equals(productIdentifier));
		XmlRewardAppSetting xmlRewardAppSetting2;
		if (xmlRewardAppSetting == null)
		{
			xmlRewardAppSetting2 = Enumerable.FirstOrDefault<XmlRewardAppSetting>(this.AppSettings, (XmlRewardAppSetting k) => k.Id.Equals("*"));
			if (xmlRewardAppSetting2 == null)
			{
				return 1f;
			}
			else
			{
				return xmlRewardAppSetting2.CoinMultiplier;
			}
		}
		else
        {
			return xmlRewardAppSetting.CoinMultiplier;
		}
	}

	public List<XmlItemRef> GetRewards(int level)
	{
		List<XmlItemRef> list = new List<XmlItemRef>();
		List<XmlRewardDefRef> list2 = this.GetFixedRewards(level);
		// Dynamic rewards are used only when the level has no usable fixed rewards.
		if (list2.Count == 0)
		{
			list2.AddRange(this.GetDynamicRewards(level));
		}
		if (list2.Count > 0)
		{
			// Ascending Points, and with Reverse this gives descending Points. Items from
			// higher-point definitions come first in the result.
			list2.Sort((XmlRewardDefRef k, XmlRewardDefRef l) => k.Definition.Points.CompareTo(l.Definition.Points));
			list2.Reverse();
			foreach (XmlRewardDefRef current in list2)
			{
				list.AddRange(this.GetDefinitionItems(current.Definition));
			}
		}
		list = this.MergeCoinRewards(list);
		return list;
	}

	private List<XmlItemRef> MergeCoinRewards(List<XmlItemRef> items)
	{
		List<XmlItemRef> list = items.FindAll((XmlItemRef x) => x.Id == "c");
		if (list.Count == 0)
		{
			return items;
		}
		XmlItemRef xmlItemRef = new XmlItemRef();
		xmlItemRef.Id = "c";
		xmlItemRef.Quantity = 0;
		foreach (XmlItemRef current in list)
		{
			xmlItemRef.Quantity += current.Quantity;
		}
		// Coins of 50 and 25 with a multiplier of 1.5 give 112, because the cast truncates 112.5.
		// The merged entry is then put first.
		xmlItemRef.Quantity = (int)((float)xmlItemRef.Quantity * this.GetCoinMultiplier());
		items.RemoveAll((XmlItemRef x) => x.Id == "c");
		items.Insert(0, xmlItemRef);
		return items;
	}

	private List<XmlRewardDefRef> GetDynamicRewards(int level)
	{
		this.grabbedItems.Clear();
		// References without a Definition are dropped before the cursor walks them.
		List<XmlRewardDefRef> list = (this.DynamicRewards != null && this.DynamicRewards.Count != 0) ? this.DynamicRewards.FindAll((XmlRewardDefRef k) => k.Definition != null) : new List<XmlRewardDefRef>();
		List<XmlRewardDefRef> list2 = new List<XmlRewardDefRef>();
		if (list.Count == 0)
		{
			return list2;
		}
		App.Automation.RewardCursor cursor = new App.Automation.RewardCursor(level, list);
		while (cursor.A())
		{
			list2.Add(cursor.a());
		}
		return list2;
	}

	private List<XmlRewardDefRef> GetFixedRewards(int level)
	{
		this.grabbedItems.Clear();
		List<XmlRewardDefRef> list = new List<XmlRewardDefRef>();
		if (this.FixedRewards == null || this.FixedRewards.Count == 0)
		{
			Client.Logger.A(LogCat.GAMEPLAY, "rewards empty");
			return list;
		}
		XmlLevelReward xmlLevelReward = Enumerable.FirstOrDefault<XmlLevelReward>(this.FixedRewards, (XmlLevelReward x) => x.Level == level);
		if (xmlLevelReward == null)
		{
			Client.Logger.A(LogCat.GAMEPLAY, "static reward not found for level " + level);
			return list;
		}
		if (xmlLevelReward.DefRefs != null && xmlLevelReward.DefRefs.Length > 0)
		{
			XmlRewardDefRef[] defRefs = xmlLevelReward.DefRefs;
			for (int i = 0; i < defRefs.Length; i++)
			{
				XmlRewardDefRef item = defRefs[i];
				if (item.Definition != null)
				{
					list.Add(item);
				}
			}
		}
		return list;
	}

	private List<XmlItemRef> PickItems(XmlItemParam param)
	{
		List<XmlItemRef> list = new List<XmlItemRef>();
		List<XmlInAppItem> list2 = param.Items.ToList<XmlInAppItem>();
		// Type-0 items already owned or already picked in this lookup are excluded, while other
		// types can repeat.
		list2.RemoveAll((XmlInAppItem x) => x.Type == 0 && State.ar<IabManager>().Inventory.B(x.Id));
		list2.RemoveAll((XmlInAppItem x) => x.Type == 0 && this.grabbedItems.Find((XmlItemRef y) => y.Id.Equals(x.Id)) != null);
		// Picking is all or nothing: if fewer than Quantity candidates remain, nothing is picked.
		if (list2.Count < param.Quantity)
		{
			Client.Logger.A(LogCat.GAMEPLAY, string.Concat(new object[]
			{
				"can't pick ",
				param.Quantity,
				" more items from param ",
				param.ParamId,
				", because we don't have enough left"
			}));
			return list;
		}
		for (int i = 0; i < param.Quantity; i++)
		{
			// Each pick is removed from the candidates, so one call never returns the same item
			// twice.
			int index = this.random.Next(0, list2.Count);
			XmlInAppItem xmlInAppItem = list2[index];
			list.Add(new XmlItemRef(xmlInAppItem));
			list2.RemoveAt(index);
		}
		this.grabbedItems.AddRange(list);
		return list;
	}

	private XmlRewardDefinition ResolveDefinition(XmlRewardDefinition definition)
	{
		if (definition.ItemRef != null)
		{
            bool itemInAppObtained = State.ar<EconomyManager>().CanAffordAvatarArticle(definition.ItemRef.Item);
			if (!itemInAppObtained)
			{
				// The replacement is returned as is, without these checks being run on it.
				return (definition.Replacement != null) ? definition.Replacement.Definition : null;
			}
		}
		else
		{
			if (definition.ItemParam != null)
			{
                bool hasObtainableItemLeft = State.ar<EconomyManager>().IsCategoryAvailable(definition.ItemParam.ParamId);
				if (!hasObtainableItemLeft)
				{
					return (definition.Replacement != null) ? definition.Replacement.Definition : null;
				}
			}
		}
		return definition;
	}

	private List<XmlItemRef> GetDefinitionItems(XmlRewardDefinition definition)
	{
		List<XmlItemRef> list = new List<XmlItemRef>();
		definition = this.ResolveDefinition(definition);
		if (definition == null)
		{
			return list;
		}
		// An ItemRef takes precedence, so ItemParam is used only when ItemRef is null.
		if (definition.ItemRef != null)
		{
			list.Add(definition.ItemRef);
		}
		else
		{
			if (definition.ItemParam != null)
			{
				return this.PickItems(definition.ItemParam);
			}
		}
		return list;
	}
}
