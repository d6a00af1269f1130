/*
 * Supplies the base live-asset manager with a table of asset keys and the config or string-table
 * type that each key is read into.
 */
using System;
using System.Collections.Generic;

public class GameLiveAssetManager : LiveAssetManager
{
	// ========================================
	// Constructor.
	// ========================================

	/// <summary>
	/// Initializes a new instance of <see cref="GameLiveAssetManager"/>.
	/// </summary>
	public GameLiveAssetManager()
		: base()
	{
	}

	/// <summary>
	/// A new dictionary is built on every call. Each key must be unique, or the collection
	/// initializer throws.
	/// </summary>
	public override Dictionary<string, Type> GetAssetTypes()
	{
		return new Dictionary<string, Type>()
		{
			{ "la_e", typeof(XmlEconomy) },
			{ "la_xp", typeof(XpTable) },
			{ "la_re", typeof(XmlRewards) },
			{ "la_sh", typeof(XmlShop) },
			{ "la_iab", typeof(XmlInAppBilling) },
			{ "la_t", typeof(XmlAppSectionTracks) },
			{ "la_a", typeof(XmlAppSectionAchievements) },
			{ "la_u", typeof(XmlUnlocks) },
			{ "la_s", typeof(StringTableBase) }
		};
	}
}
