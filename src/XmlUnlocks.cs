using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using UnityEngine;


/// <summary>
/// An xml unlock collection.
/// </summary>
[XmlType("Unlocks")]
[ProtoContract(Name = "s")]
public class XmlUnlocks : XmlSection
{
    #region Fields

    [ProtoMember(1)]
    [XmlArray]
    public XmlUnlockApp[] Apps;
    /// <summary>
    /// Merged unlock set for the running app. It is built on the first read of Unlocks and never
    /// rebuilt for this instance.
    /// </summary>
    XmlUnlockApp unlocks;

    #endregion

    #region Properties

    XmlUnlockApp Unlocks
    {
        get
        {
            if (unlocks == null)
                unlocks = GetUnlocks();

            return unlocks;
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Gets the recently unlocked unlocks based on the last level and current level the player is at.
    /// </summary>
    /// <param name="oldLevel">The previous level.</param>
    /// <param name="newLevel">The new level.</param>
    /// <returns>A list of the recently unlocked unlocks.</returns>
    public List<XmlUnlock> GetRecentUnlocks(int oldLevel, int newLevel)
    {
        var recentUnlocks = new List<XmlUnlock>();

        // Shop articles come before game types in the result.
        foreach (XmlUnlockArticle unlock in this.Unlocks.ShopArticles)
        {
            // Counts an unlock only if oldLevel < Level <= newLevel. For example, Level 5 is
            // included going from 4 to 5 but not from 5 to 6. If newLevel <= oldLevel, the result
            // is empty.
            if (unlock.IsLocked(oldLevel) && !unlock.IsLocked(newLevel))
                recentUnlocks.Add(unlock);
        }

        foreach (XmlUnlockGameType unlock in this.Unlocks.GameTypes)
        {
            if (unlock.IsLocked(oldLevel) && !unlock.IsLocked(newLevel))
                recentUnlocks.Add(unlock);
        }

        return recentUnlocks;
    }

    /// <summary>
    /// Gets whether the specified game type is still locked or not.
    /// </summary>
    /// <param name="type">The game type.</param>
    /// <param name="unlock">The unlock.</param>
    /// <returns>Whether the specified game type is still locked or not.</returns>
    public bool IsGameTypeLocked(StateGameMenuModeSelection.GameType type,
                                 out XmlUnlockGameType unlock)
    {
        // A game type with no entry counts as unlocked, and unlock comes back null.
        unlock = this.Unlocks.GameTypes.Find(k => k.Id == type);

        if (unlock == null)
            return false;

        return unlock.IsLocked();
    }

    /// <summary>
    /// Gets whether the specified shop article is still locked or not.
    /// </summary>
    /// <param name="id">The shop article id.</param>
    /// <param name="unlock">The unlock.</param>
    /// <returns>Whether the specified shop article is still locked or not.</returns>
    public bool IsShopArticleLocked(string id, out XmlUnlockArticle unlock)
    {
        // Ids match ordinal and case-insensitively. An unknown article counts as unlocked, and
        // unlock comes back null.
        unlock = this.Unlocks.ShopArticles.Find(k => k.Id.Equals(id,
                                                                 StringComparison.
                                                                     OrdinalIgnoreCase));

        if (unlock == null)
            return false;

        return unlock.IsLocked();
    }

    /// <summary>
    /// Starts from the "*" entry and lets the entry for the current product identifier replace any
    /// item with the same Id. String ids are compared with == here, so this match is
    /// case-sensitive.
    /// </summary>
    XmlUnlockApp GetUnlocks()
    {
        // Create the unlocks
        var unlocks = new XmlUnlockApp();

        // Get the current app
        string current;

        try
        {
            current = State.Get<ApplicationArguments>().Package.ProductIdentifier;
        }
        catch (Exception)
        {
            // Without a product identifier the set is empty, so every lookup reports unlocked.
            // Because the empty set is cached, this lasts for the life of this instance.
            return unlocks;
        }

        // Add our unlocks
        XmlUnlockApp iosUnlocks = Apps.FirstOrDefault(k => k.Id.Equals("*"));
        if (iosUnlocks != null)
        {
            // ToList copies the lists, so the Remove and Add calls below leave the "*" entry's own
            // lists untouched. The items themselves are shared.
            unlocks.GameTypes = iosUnlocks.GameTypes.ToList();
            unlocks.ShopArticles = iosUnlocks.ShopArticles.ToList();
        }

        XmlUnlockApp matchedUnlocks = Apps.FirstOrDefault(k => k.Id.Equals(current));
        if (matchedUnlocks != null)
        {
            // Combine
            foreach (XmlUnlockGameType gameType in matchedUnlocks.GameTypes)
            {
                XmlUnlockGameType oldGameType =
                    unlocks.GameTypes.Find(k => k.Id == gameType.Id);

                if (oldGameType == null)
                    unlocks.GameTypes.Add(gameType);
                else
                {
                    // The replacement is appended, so overridden items move to the end of the
                    // list.
                    unlocks.GameTypes.Remove(oldGameType);
                    unlocks.GameTypes.Add(gameType);
                }
            }

            foreach (XmlUnlockArticle shopArticle in matchedUnlocks.ShopArticles)
            {
                XmlUnlockArticle oldShopArticle =
                    unlocks.ShopArticles.Find(k => k.Id == shopArticle.Id);

                if (oldShopArticle == null)
                    unlocks.ShopArticles.Add(shopArticle);
                else
                {
                    unlocks.ShopArticles.Remove(oldShopArticle);
                    unlocks.ShopArticles.Add(shopArticle);
                }
            }
        }

        return unlocks;
    }
    #endregion
}
