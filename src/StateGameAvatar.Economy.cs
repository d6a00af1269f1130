using System.Collections.Generic;

/// <summary>More of StateGameAvatar: the economy items it sells and releasing its assets.</summary>
public partial class StateGameAvatar
{
	/// <summary>
	/// Collects the avatar items of the billing config for later use: FindInAppItem looks up the
	/// item to buy for a locked variation among them.
	/// </summary>
	protected void CompleteAvatarCustomization()
	{
		InAppItems = new List<XmlInAppItem>(Economy.AvailableAvatarItems);
	}

	/// <summary>Releases the assets (textures, models) this state loaded.</summary>
	protected void aG()
	{
		ReleaseStateAssets();
	}
}
