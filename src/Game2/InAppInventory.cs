/*
 * Keeps one player's in-app purchase state: a list of store purchases, an item-count table and a
 * log of item transfers, all marked for protobuf and persisted through a static IabManager. Load
 * must run first: it sets that manager and returns the inventory stored in the profile, or a fresh
 * one when none is stored, it cannot be read, or its nickname differs from the profile's.
 * Purchases enter through AddPurchase and the two AddPurchasesFromStore overloads; a
 * non-consumable also gets a count of one in the item table. Item changes go through TransferItem,
 * which checks and consumes the source, updates the destination, and records a TransferRecord
 * passed to ControlNode.A. Several changing methods end in Save, which writes through a serializer
 * bound to the nickname.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Text;
using System;
using Client;
using Magic.Game.Common.Profile;
using Api.Requests;

namespace Game2
{
	[ProtoContract]
	public class InAppInventory
	{
		public const string AdminSourceId = "admin";

		/// <summary>
		/// Set only by Load and shared by every instance; Save persists through it, so Load must
		/// run before any save.
		/// </summary>
		private static IabManager iabManager;

		/// <summary>
		/// The protobuf tags (1 purchases, 2 items, 3 transfers, 4 nickname) identify fields in
		/// stored data; renumbering them would stop existing saved inventories from reading back
		/// correctly.
		/// </summary>
		[ProtoMember(2)]
		private InAppInventoryItems items = new InAppInventoryItems();

		[ProtoMember(1)]
		private List<IabManager.Purchase> purchases;

		/// <summary>
		/// Not serialized: the parameterless constructor leaves it null and Load attaches the
		/// serializer it used, while the nickname constructor and RenameInventory build one for the
		/// given name.
		/// </summary>
		private InventorySerializer serializer;

		[ProtoMember(4)]
		private string nickname;

		public bool HasChanges = false;

		[ProtoMember(3)]
		private List<TransferRecord> transfers;

		/// <summary>
		/// Leaves nickname and serializer unset; an instance built this way needs Load to fill the
		/// serializer before Save can work.
		/// </summary>
		public InAppInventory()
		{
		}

		public InAppInventory(string nickname)
		{
			this.nickname = nickname;
			this.serializer = new InventorySerializer(nickname, false);
		}

		/// <summary>
		/// These short members forward to the named methods below with no extra logic; aRA only
		/// writes HasChanges.
		/// </summary>
		public bool aRA { set { HasChanges = value; } }
		public InAppInventoryItems A() => this.GetItems();
		public void A(InAppInventoryItems adminItems) => this.ApplyAdminItems(adminItems);
		public void A(LogCat logCat) => this.Log(logCat);
		public bool A(string sourceId, int sourceCount, string destId, int destCount, bool save) => this.TransferItem(sourceId, sourceCount, destId, destCount, save);
		public bool a(string sourceId, int sourceCount, string destId, int destCount, bool save) => this.TryTransferItem(sourceId, sourceCount, destId, destCount, save);
		public bool a(string itemId, int amount) => this.ConsumeItem(itemId, amount);
		public bool a(string productId) => this.HasPurchase(productId);
		public bool B(string itemId) => this.HasItem(itemId);
		public void d() => this.Save();

	    public InAppInventoryItems GetItems()
	    {
	        return this.items;
	    }

		public string GetNickname()
		{
			return this.nickname;
		}

	    public List<IabManager.Purchase> GetPurchases()
	    {
	        // The field is null on a fresh inventory and may be null after loading; it is created
	        // on first access so callers never receive null.
	        return this.purchases ?? (this.purchases = new List<IabManager.Purchase>());
	    }

		public List<TransferRecord> GetTransfers()
		{
			return this.transfers ?? (this.transfers = new List<TransferRecord>());
		}

		/// <summary>
		/// Lists every purchase, then the local and synced entries of the item table, each under
		/// its own header, one line per key.
		/// </summary>
		public override string ToString()
		{
			StringBuilder stringBuilder = new StringBuilder();
			using (List<IabManager.Purchase>.Enumerator enumerator = this.GetPurchases().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IabManager.Purchase current = enumerator.Current;
					stringBuilder.Append(current + "\n");
				}
			}
			stringBuilder.Append("--- LOCAL ---\n");
			using (Dictionary<string, int>.KeyCollection.Enumerator enumerator2 = this.GetItems().EntriesLocal.Dictionary.Keys.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					string current2 = enumerator2.Current;
					stringBuilder.Append(string.Concat(new object[]
					{
						"Key = ",
						current2,
						" Value = ",
						this.GetItems().EntriesLocal.Dictionary[current2],
						"\n"
					}));
				}
			}
			stringBuilder.Append("--- SYNCED ---\n");
			using (Dictionary<string, int>.KeyCollection.Enumerator enumerator3 = this.GetItems().EntriesSynced.Dictionary.Keys.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					string current3 = enumerator3.Current;
					stringBuilder.Append(string.Concat(new object[]
					{
						"Key = ",
						current3,
						" Value = ",
						this.GetItems().EntriesSynced.Dictionary[current3],
						"\n"
					}));
				}
			}
			return stringBuilder.ToString();
		}

	    /// <summary>
	    /// The admin change is applied once through ApplyAdminModification and recorded as no
	    /// transfer: the server already holds it from the modification upload.
	    /// </summary>
	    public void ApplyAdminItems(InAppInventoryItems inAppInventoryItems)
	    {
	        // No Save follows, so the change persists only when a later call saves.
	        this.GetItems().ApplyAdminModification(inAppInventoryItems);
	    }

	    /// <summary>
	    /// The new serializer must be built before Save, because Save compares the serializer's
	    /// nickname with this one and logs a warning when they differ.
	    /// </summary>
	    public void RenameInventory(string newNickname)
	    {
	        Logger.A(LogCat.IN_APP_PURCHASE, "Inventory: nickname changed, re-saving to profile with new nickname: " + newNickname);
	        this.nickname = newNickname;
	        this.items.OnRenamed(this.nickname);
	        this.serializer = new InventorySerializer(newNickname, false);
	        this.Save();
	    }

	    /// <summary>
	    /// Matches existing purchases by ProductId; only owned, non-consumable products not yet
	    /// present are added, with empty token and payload. The inner adds pass save false so the
	    /// inventory is saved once at the end, and only if something was added.
	    /// </summary>
	    public void AddPurchasesFromStore(List<IabManager.ProductEntry> list)
		{
			bool changed = false;
			foreach (IabManager.ProductEntry current in list)
			{
				IabManager.Purchase purchase = this.GetPurchases().Find((IabManager.Purchase p) => p.ProductId.Equals(current.ProductId));
				if (purchase == null && current.Owned && !current.IsConsumable())
				{
                    Logger.A(LogCat.IN_APP_PURCHASE, "11" + current.ProductId + " " + current.GetCatalogProduct().Type);
					changed = true;
					this.AddNewPurchase(string.Empty, current.GetCatalogProduct().Type, current.ProductId, string.Empty, false);
				}
			}
			if (changed)
			{
				this.Save();
			}
		}

	    public bool AddPurchase(IabManager.Purchase purchase, bool save = true)
	    {
	        // Duplicates are detected by token only, and stored entries with a null or empty token
	        // never match, so a purchase whose token is empty is never rejected here.
	        IabManager.Purchase existing = this.GetPurchases().Find((IabManager.Purchase p) => !string.IsNullOrEmpty(p.Token) && p.Token.Equals(purchase.Token));
	        if (existing != null)
	        {
	            Logger.A(LogCat.IN_APP_PURCHASE, "InAppInventory: can't add purchase " + purchase + "12");
	            return false;
	        }
	        Logger.A(LogCat.IN_APP_PURCHASE, "adding to inventory purchases: " + purchase);
	        this.GetPurchases().Add(purchase);
	        // A non-consumable absent from the item table is granted through a transfer from
	        // itself with source count 0, which skips consumption, gives 1 to AddItem, and still
	        // records a transfer.
	        if (!purchase.IsConsumable() && this.items.Get(purchase.ProductId) == 0)
	        {
	            Logger.A(LogCat.IN_APP_PURCHASE, "adding non-consumable purchase to items: " + purchase.ProductId);
	            this.TransferItem(purchase.ProductId, 0, purchase.ProductId, 1, false);
	        }
	        if (save)
	        {
	            this.Save();
	        }
	        return true;
	    }

	    /// <summary>
	    /// Skips any purchase whose ProductId is already in the list, even with a new token; the
	    /// rest go through AddPurchase without saving, which may still reject them by token,
	    /// followed by a single Save when anything was new.
	    /// </summary>
	    public void AddPurchasesFromStore(List<IabManager.Purchase> list)
		{
			bool changed = false;
			foreach (IabManager.Purchase purchase in list)
			{
				IabManager.Purchase existing = this.GetPurchases().Find((IabManager.Purchase p) => p.ProductId.Equals(purchase.ProductId));
				if (existing == null)
				{
                    Logger.A(LogCat.IN_APP_PURCHASE, "13" + purchase);
					changed = true;
					this.AddPurchase(purchase, false);
				}
			}
			if (changed)
			{
				this.Save();
			}
		}

		/// <summary>
		/// Empties items, purchases and transfers in memory but does not save.
		/// </summary>
		public void Clear2()
		{
			this.GetItems().Clear();
			this.GetPurchases().Clear();
			this.GetTransfers().Clear();
		}

		public List<IabManager.Purchase> FindRedeemablePurchases()
		{
			// Only consumable purchases still in NOT_REDEEMED state qualify; non-consumables are
			// never returned.
			return this.GetPurchases().FindAll((IabManager.Purchase purchase) => purchase.IsConsumable() && purchase.State == IabManager.PurchaseState.NOT_REDEEMED);
		}

		/// <summary>
		/// True for a stored non-consumable purchase with this id, or else for a positive item
		/// count under the same id, so consumables only count through the item table.
		/// </summary>
		public bool HasPurchase(string productId)
		{
			bool result = this.GetPurchases().Find((IabManager.Purchase p) => p.ProductId.Equals(productId) && !p.IsConsumable()) != null;
			if (result)
			{
				return true;
			}
			return this.items.Get(productId) > 0;
		}

		public bool HasItem(string itemId)
		{
			return this.items.Get(itemId) > 0;
		}

		public bool IsEmpty()
		{
			// Reads the field directly so an empty check does not create the list; transfers are
			// not considered.
			return (this.purchases == null || this.purchases.Count == 0) && this.GetItems().IsEmpty;
		}

		/// <summary>
		/// Returns null from nowhere: every path ends with a usable inventory, either the stored
		/// one or a fresh one under the profile nickname.
		/// </summary>
		public static InAppInventory Load(IabManager manager, XmlProfile profile)
		{
			InAppInventory.iabManager = manager;
			string inventoryData = profile.Inventory;
			Logger.A(LogCat.IN_APP_PURCHASE, "loading in app inventory for player: " + profile.Player.Nickname);
			InAppInventory inventory;
			if (string.IsNullOrEmpty(inventoryData))
			{
				inventory = null;
			}
			else
			{
				// The serializer is bound to the profile nickname and, on success, is kept by the
				// loaded inventory so later saves use the same name.
				InventorySerializer loadedSerializer = new InventorySerializer(profile.Player.Nickname, false);
				inventory = loadedSerializer.A<InAppInventory>(inventoryData);
				if (inventory == null)
				{
                    Logger.a("Could not load inapp inventory for player " + profile.Player.Nickname + " from profile. Creating default one");
				}
				else
				{
					inventory.serializer = loadedSerializer;
				}
			}
			if (inventory != null)
			{
                Logger.G("data object nickname = " + inventory.GetNickname());
                Logger.G("profile nickname = " + profile.Player.Nickname);
				// The nickname check is case-insensitive; a stored inventory with no nickname or
				// another player's nickname is discarded and replaced by a fresh one.
				if (inventory.GetNickname() != null && inventory.GetNickname().Equals(profile.Player.Nickname, StringComparison.OrdinalIgnoreCase))
				{
					using (List<IabManager.Purchase>.Enumerator enumerator = inventory.GetPurchases().GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							IabManager.Purchase current = enumerator.Current;
                            Logger.A(LogCat.IN_APP_PURCHASE, "14" + current);
						}
					}
					inventory.Log(LogCat.IN_APP_PURCHASE);
				}
				else
				{
					Logger.A(LogCat.IN_APP_PURCHASE, "loaded inventory from profile for player " + profile.Player.Nickname + " is invalid. The nickname of the inventory found in the profile is " + inventory.GetNickname());
					inventory = null;
				}
			}
			if (inventory == null)
			{
				Logger.A(LogCat.IN_APP_PURCHASE, "15");
				inventory = new InAppInventory(profile.Player.Nickname);
			}
			return inventory;
		}

		/// <summary>
		/// A source count of 0 skips consumption entirely, which lets grants come from nothing.
		/// When consumption fails, false is returned before the destination or the transfer log is
		/// touched. With a non-zero source count a save still happens inside ConsumeItem even when
		/// save is false.
		/// </summary>
		public bool TransferItem(string sourceId, int sourceCount, string destId, int destCount, bool save = true)
		{
			if (sourceCount != 0 && !this.ConsumeItem(sourceId, sourceCount))
			{
				return false;
			}
			this.AddItemAmount(destId, destCount);
			this.RecordTransfer(sourceId, sourceCount, destId, destCount);
			if (save)
			{
				this.Save();
			}
			return true;
		}

		public bool TryTransferItem(string sourceId, int sourceCount, string destId, int destCount, bool save = true)
		{
			// Performs the transfer only while the destination count is zero or less; e.g. with a
			// destination count of 1 it returns false without touching the source.
			return this.items.Get(destId) <= 0 && this.TransferItem(sourceId, sourceCount, destId, destCount, save);
		}

		private void AddItemAmount(string itemId, int amount)
		{
			this.GetItems().AddItem(itemId, amount);
			Logger.A(LogCat.IN_APP_PURCHASE, string.Concat(new object[]
			{
				"19",
				itemId,
				": adding ",
				amount,
				" new amount: ",
				this.GetItems().Get(itemId)
			}));
		}

		/// <summary>
		/// Builds the purchase from its id, token and payload, sets its type, then leaves duplicate
		/// checks and item grants to AddPurchase.
		/// </summary>
		private bool AddNewPurchase(string token, XmlInAppArticle.InAppType type, string productId, string payload, bool save = true)
		{
			IabManager.Purchase purchase = new IabManager.Purchase(productId, token, payload) {
				Type = type
			};
			return this.AddPurchase(purchase, save);
		}

		private void RecordTransfer(string sourceId, int sourceCount, string destId, int destCount)
		{
			TransferRecord record = new TransferRecord();
			record.SourceId = sourceId;
			record.SourceCount = sourceCount;
			record.DestId = destId;
			record.DestCount = destCount;
			TransferRecord transfer = record;
			DateTime epoch = new DateTime(1970, 1, 1);
			DateTime now = DateTime.UtcNow;
			// Ticks are 100 ns units, so dividing by 10000 gives milliseconds since 1970 in UTC;
			// e.g. 10,000,000 ticks past the epoch is 1000.
			transfer.Timestamp = (now.Ticks - epoch.Ticks) / 10000L;
			transfer = record;
			Logger.A(LogCat.IN_APP_PURCHASE, "Transfer " + transfer);
			this.GetTransfers().Add(transfer);
			// Every recorded transfer is also wrapped in an InventoryUpdate and passed to
			// ControlNode.A.
			ControlNode.A(new IabManager.InventoryUpdate
			{
				Record = transfer
			}, true);
		}

		/// <summary>
		/// Fails when the key is absent or when the available count minus the amount is negative,
		/// e.g. 3 available and 5 requested; e.g. 3 available and 2 requested passes the check.
		/// Success saves immediately.
		/// </summary>
		public bool ConsumeItem(string itemId, int amount = 1)
		{
			if (this.GetItems().ContainsKey(itemId))
			{
				int available = this.GetItems().Get(itemId);
				if (available - amount >= 0)
				{
					this.GetItems().AddItem(itemId, -amount);
					available = this.GetItems().Get(itemId);
					Logger.A(LogCat.IN_APP_PURCHASE, "20" + itemId + "', new amount = " + available);
					this.Save();
					return true;
				}
				Logger.A(LogCat.IN_APP_PURCHASE, "21" + amount + " of '" + itemId + "'. Only " + available + " available in stock");
				return false;
			}
			Logger.A(LogCat.IN_APP_PURCHASE, "22" + itemId + "' was not found");
			return false;
		}

		public bool RedeemPurchase(IabManager.Purchase purchase)
		{
			// The purchase is found by token among the stored purchases; when it is not stored
			// nothing is changed and false is returned.
			IabManager.Purchase existing = this.GetPurchases().Find((IabManager.Purchase p) => p.Token.Equals(purchase.Token));
			if (existing != null)
			{
				purchase.State = IabManager.PurchaseState.REDEEMED;
				if (purchase.GetCatalogProduct().ItemRefs != null)
				{
					Logger.A(LogCat.IN_APP_PURCHASE, "16" + purchase.GetCatalogProduct().ItemRefs.Length + " items");
					XmlItemRef[] itemRefs = purchase.GetCatalogProduct().ItemRefs;
					for (int i = 0; i < itemRefs.Length; i++)
					{
						XmlItemRef xmlItemRef = itemRefs[i];
						if (xmlItemRef.Item != null)
						{
							// Each referenced item with a non-null Item is granted by a zero-cost
							// transfer from the product id, and each of these saves; e.g. two item
							// refs give two transfer records and, with the final Save, three
							// saves.
							this.TransferItem(purchase.ProductId, 0, xmlItemRef.Item.Id, xmlItemRef.Quantity, true);
						}
					}
				}
				if (purchase.GetCatalogProduct().ProductRefs != null)
				{
					Logger.A(LogCat.IN_APP_PURCHASE, "17" + purchase.GetCatalogProduct().ProductRefs.Length + " products");
					XmlProductRef[] productRefs = purchase.GetCatalogProduct().ProductRefs;
					for (int j = 0; j < productRefs.Length; j++)
					{
						XmlProductRef xmlProductRef = productRefs[j];
						if (xmlProductRef.Product != null)
						{
					        this.TransferItem(purchase.ProductId, 0, xmlProductRef.Product.Id, xmlProductRef.Quantity, true);
						}
					}
				}
				this.Save();
				return true;
			}
			Logger.A(LogCat.IN_APP_PURCHASE, "17" + purchase + " because transactionId was not found");
			return false;
		}

		public bool RemovePurchaseById(string token)
		{
			// Removes only the first purchase with this token and does not save.
			IabManager.Purchase purchase = this.GetPurchases().Find((IabManager.Purchase p) => p.Token.Equals(token));
			if (purchase != null)
			{
				this.GetPurchases().Remove(purchase);
				return true;
			}
			return false;
		}

		/// <summary>
		/// A nickname mismatch between serializer and inventory is only logged; the save still
		/// proceeds. Any exception is caught and logged, so callers get no signal that a save
		/// failed.
		/// </summary>
		public void Save()
		{
			try
			{
				if (!this.serializer.A().Equals(this.GetNickname(), StringComparison.OrdinalIgnoreCase))
				{
					Logger.A("InAppInventory: trying to serialize inventory with the wrong nickname. Inventory nickname = " + this.GetNickname() + ", serializer nickname = " + this.serializer.A());
				}
				string text = this.serializer.A(this);
				iabManager.SaveInventory(text);
			}
			catch (Exception ex)
			{
				Logger.A(LogCat.IN_APP_PURCHASE, "18", ex, null);
				if (ex.InnerException != null)
				{
					Logger.a(LogCat.IN_APP_PURCHASE, "InnerException:\n" + ex.InnerException.Message);
				}
			}
		}

		public void Log(LogCat logCat = LogCat.DEFAULT)
		{
			Logger.A(logCat, "----- Inventory -----");
			Logger.A(logCat, ToString());
		}

		/// <summary>
		/// Serialized with its own protobuf tags; Sku, ProductId and aRe all return DestId, aRE
		/// returns DestCount and aRf returns SourceId.
		/// </summary>
		[ProtoContract]
		public class TransferRecord
		{
			[ProtoMember(1)]
			public int DestCount;

			[ProtoMember(2)]
			public string DestId;

			[ProtoMember(3)]
			public int SourceCount;

			[ProtoMember(4)]
			public string SourceId;

			[ProtoMember(5)]
			public long Timestamp;

			public string aRe => DestId;
			public string Sku => DestId;
			public string ProductId => DestId;
			public int aRE => DestCount;
			public string aRf => SourceId;

			public override string ToString()
			{
				return string.Concat(new object[]
				{
					"SourceId: ",
					this.SourceId,
					" SourceCount: ",
					this.SourceCount,
					" DestId: ",
					this.DestId,
					" DestCount: ",
					this.DestCount,
					" Timestamp: ",
					this.Timestamp
				});
			}
		}
	}
}
