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

	/// <summary>After an item is bought with coins (OnPurchaseRequested), its lock goes and OK replaces Buy.</summary>
	public override void OnChildResult(ControlNode controlNode)
	{
		base.OnChildResult(controlNode);
		StateGameBuyVirtualItem buy = controlNode as StateGameBuyVirtualItem;
		if (buy != null && buy.Success && SelectedItem != null)
		{
			RefreshAllItems();
			UpdateConfirmButtons(true, SelectedItem.InAppItem != null);
		}
	}

	/// <summary>Releases the assets (textures, models) this state loaded.</summary>
	protected void aG()
	{
		ReleaseStateAssets();
	}
}
