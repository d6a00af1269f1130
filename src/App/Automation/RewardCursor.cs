using System;
using System.Collections.Generic;
using Magic.Gui.Unity;
using System.Linq;
using UnityEngine;
using BuildConfiguration;

namespace App.Automation
{
    /// <summary>
    /// Draws rewards from a weighted pool within a points budget. After each draw, rewards that no
    /// longer fit are dropped and the ranges are rebuilt.
    /// </summary>
    public class RewardCursor
    {
        private static System.Random random = new System.Random();
        private List<XmlItemRef> deliveredItems;
        private int totalWeight;
        private Dictionary<string, int> deliveredParams;
        private int remainingPoints;
        private List<XmlRewardDefRef> rewards;
        private List<RewardRange> ranges;

        public RewardCursor (int i, List<XmlRewardDefRef> list)
        {
            // The budget is one below i. For example, i = 10 allows rewards of up to 9 points in
            // total.
            remainingPoints = i - 1;
            rewards = list;
            deliveredItems = new List<XmlItemRef>();
            deliveredParams = new Dictionary<string, int>();
            RemoveInvalidRewards();

            this.BuildRanges();
        }

		public bool A() => this.HasRemaining();

        public XmlRewardDefRef a() => this.Roll();

		public bool HasRemaining()
        {
            // Drawing stops once the budget is spent or no candidate is left.
            return this.remainingPoints > 0 && ranges.Count > 0;
        }

        public XmlRewardDefRef Roll()
        {
            int num = random.Next(0, totalWeight);
            RewardRange cPoolRangedItem = ranges.Find((k) => num >= k.LowBound && num <= k.HighBound);
            if (cPoolRangedItem == null)
            {
                Client.Logger.a(LogCat.GAMEPLAY, "could not roll for item");
            }
            XmlRewardDefRef rewardDef = cPoolRangedItem.Reward;
            // Points can take the budget to zero or below, which ends HasRemaining.
            remainingPoints = remainingPoints - rewardDef.Definition.Points;
            this.Update(rewardDef);
            return rewardDef;
        }

        private bool HasEnoughItems(XmlItemParam param)
        {
            // Available count: the items for this param, minus solo items already owned or
            // delivered, minus the owned balance and quantities already delivered for the param.
            // It must cover the requested Quantity.
            List<XmlInAppItem> itemsWithCorrectId = param.Items.ToList();
            itemsWithCorrectId.RemoveAll(new Predicate<XmlInAppItem>(this.IsOwnedSoloItem));
            if (itemsWithCorrectId.Count == 0)
            {
                return false;
            }

            int quantity = itemsWithCorrectId.Count;
            int currentBalance = EconomyManager.CountOwnedItems(param.ParamId);
            quantity -= currentBalance;
            if (deliveredParams.ContainsKey(param.ParamId))
            {
                quantity -= deliveredParams[param.ParamId];
            }
            
            if (quantity < param.Quantity)
            {
                return false;
            }

            return true;
        }

        private bool IsLocked(XmlInAppItem sortimentItem)
        {
            XmlUnlockArticle block;
            bool locked = AppConfigStore.GetSection<XmlUnlocks>().IsShopArticleLocked(sortimentItem.Id, out block);
            return locked;
        }

        private bool IsOwnedOrDelivered(XmlInAppItem sortimentItem)
        {
		    // check already in inventory
            if(State.ar<IabManager>().Inventory.HasItem(sortimentItem.Id))
                return true;
            
            // check already delivered
            if(deliveredItems.Find(k => k.Id.Equals(sortimentItem.Id)) != null)
                return true;
            
			return false;
        }

        private void Update(XmlRewardDefRef rewardDef)
        {
            // Item refs are tracked per item. Param rewards add up quantity per ParamId so
            // HasEnoughItems can subtract them.
            if (rewardDef.Definition.ItemRef != null)
            {
                deliveredItems.Add(rewardDef.Definition.ItemRef);
            }
            else if (rewardDef.Definition.ItemParam != null)
            {
                string paramId = rewardDef.Definition.ItemParam.ParamId;
                int quantity = rewardDef.Definition.ItemParam.Quantity;
                if (deliveredParams.ContainsKey(paramId))
                {
                    deliveredParams[paramId] += quantity;
                }
                else
                {
                    deliveredParams.Add(paramId, quantity);
                }
            }
            if (this.RemoveInvalidRewards())
            {
                BuildRanges();
            }
        }

        private bool HasEnoughContents(XmlInAppItem sortimentItem)
        {
            // An item without a "contains" parameter has no contents to check.
            if (!sortimentItem.HasParameter("contains"))
            {
                return true;
            }

            XmlItemParam param = new XmlItemParam();
            param.ParamId = sortimentItem.Parameters["contains"];
            param.Quantity = Client.Logger.A(sortimentItem.Parameters["items"], 0, 10);
            return HasEnoughItems(param);
        }

        /// <summary>
        /// Returns true when a counted removal happened, so the caller rebuilds the ranges.
        /// </summary>
        private bool RemoveInvalidRewards()
        {
            int i = 0;
            i += this.rewards.RemoveAll(new Predicate<XmlRewardDefRef>(this.IsTooExpensive));
            this.rewards.RemoveAll(new Predicate<XmlRewardDefRef>(this.IsLockedReward));
            i += this.rewards.RemoveAll(new Predicate<XmlRewardDefRef>(this.IsOwnedSoloReward));
            i += this.rewards.RemoveAll(new Predicate<XmlRewardDefRef>(this.IsUnavailableParamReward));
            i = i + this.rewards.RemoveAll(new Predicate<XmlRewardDefRef>(this.IsUnavailableBundleReward));
            return i > 0;
        }

        private bool IsOwnedSoloItem(XmlInAppItem sortimentItem)
        {
            // Type 0 items count as taken once owned or delivered. Other types stay available.
            return sortimentItem.Type == 0 && this.IsOwnedOrDelivered(sortimentItem);
        }

        private void BuildRanges()
        {
            ranges = new List<RewardRange>();
            int num = 0;
            totalWeight = 0;
            foreach (XmlRewardDefRef xmlRewardDefRef in rewards)
            {
                // Rarity is scaled by 1000 and truncated. For example, 0.25 gives 250, and
                // anything under 0.001 gives weight 0.
                int num2 = (int)(xmlRewardDefRef.Rarity * 1000f);
                totalWeight += num2;
                RewardRange cPoolRangedItem = new RewardRange();
                cPoolRangedItem.Reward = xmlRewardDefRef;
                cPoolRangedItem.LowBound = num;
                cPoolRangedItem.HighBound = num + num2;
                ranges.Add(cPoolRangedItem);
                // Bounds are inclusive, so the next range starts one past HighBound. Rarities 0.5
                // and 0.25 give [0,500] and [501,751].
                num += num2 + 1;
            }
        }

        private bool IsTooExpensive(XmlRewardDefRef reward)
        {
            return reward.Definition.Points > remainingPoints;
        }

        private bool IsLockedReward(XmlRewardDefRef reward)
        {
            return reward.Definition.ItemRef != null && IsLocked(reward.Definition.ItemRef.Item);
        }

        private bool IsOwnedSoloReward(XmlRewardDefRef reward)
        {
            return reward.Definition.ItemRef != null && reward.Definition.ItemRef.Item.Type == 0 && IsOwnedOrDelivered(reward.Definition.ItemRef.Item);
        }

        private bool IsUnavailableParamReward(XmlRewardDefRef reward)
        {
            return reward.Definition.ItemParam != null && !HasEnoughItems(reward.Definition.ItemParam);
        }

        private bool IsUnavailableBundleReward(XmlRewardDefRef reward)
        {
            return reward.Definition.ItemRef != null && !HasEnoughContents(reward.Definition.ItemRef.Item);
        }
    }

    public class RewardRange
    {
        public XmlRewardDefRef Reward;
        public int LowBound;
        public int HighBound;
    }
}
