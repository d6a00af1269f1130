using System.Collections.Generic;
using Client;

/// <summary>
/// The store plugin side of IabManager: attaching the plugin when the manager is entered, and
/// sending its events to every state.
/// </summary>
public abstract partial class IabManager
{
	public override void OnEnter()
	{
		base.OnEnter();
		this.Setup();
	}

	/// <summary>Prepares the manager; by default attaches the store plugin.</summary>
	public virtual void Setup()
	{
		this.AttachPlugin();
	}

	/// <summary>Adds the platform's store plugin; each store's manager overrides it.</summary>
	public virtual void AttachPlugin()
	{
	}

	/// <summary>Sends a billing event to the states of the tree (to all, or until one handles it).</summary>
	protected void FireEvent(object billingEvent, bool toAll)
	{
		ControlNode.Broadcast(billingEvent, toAll);
	}

	/// <summary>The store's open purchases without the consumables the inventory still has to redeem.</summary>
	protected List<Purchase> FilterNonRedeemedConsumables(List<Purchase> purchases)
	{
		List<Purchase> pending = this.Inventory.FindRedeemablePurchases();
		return purchases.FindAll(p => !(p.IsConsumable() && pending.Contains(p)));
	}

	/// <summary>The store account purchases are made for: the inventory's player.</summary>
	public string am()
	{
		return this.CurrentInventory != null ? this.CurrentInventory.GetNickname() : string.Empty;
	}
}
