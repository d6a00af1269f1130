// Stands in for the game's server: the inventories it holds (item counts, economy state, a pending admin change), the store purchases it was told of, and its special offers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal sealed partial class Store
{
	internal sealed class Inventory
	{
		/// <summary>Item counts in the order they were first set.</summary>
		public readonly Dictionary<string, int> Items = new Dictionary<string, int>();

		public string State = string.Empty;

		/// <summary>The admin change the client applies and then uploads as a modification.</summary>
		public string Pending = string.Empty;

		/// <summary>False until the client uploaded one: getinventory then answers an empty inventory.</summary>
		public bool Stored;

		/// <summary>"key,qty,key,qty,...,state", as the client reads it.</summary>
		public override string ToString()
		{
			return string.Concat(this.Items.Select(i => i.Key + "," + i.Value.ToString(CultureInfo.InvariantCulture) + ",")) + this.State;
		}

		public void Set(string serialized)
		{
			this.Items.Clear();
			string[] fields = (serialized ?? string.Empty).Split(',');
			int index = 0;
			for (; index + 1 < fields.Length; index += 2)
			{
				int quantity;
				if (int.TryParse(fields[index + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out quantity))
				{
					this.Items[fields[index]] = quantity;
				}
			}
			this.State = index < fields.Length ? fields[index] : string.Empty;
			this.Stored = true;
		}

		public int Get(string key)
		{
			int value;
			return this.Items.TryGetValue(key, out value) ? value : 0;
		}

		public void Add(string key, int quantity)
		{
			this.Items[key] = this.Get(key) + quantity;
			this.Stored = true;
		}
	}

	/// <summary>By "n:nickname" and "i:installation"; a player's nickname and installation share one.</summary>
	private readonly Dictionary<string, Inventory> inventories = new Dictionary<string, Inventory>();

	private readonly List<Dictionary<string, string>> purchases = new List<Dictionary<string, string>>();

	/// <summary>The inventory of the call's nickname, else of its installation; a new one starts with the pending admin change.</summary>
	private Inventory InventoryOf(Call c)
	{
		Inventory inventory;
		if (!(c.Has("nick") && this.inventories.TryGetValue("n:" + c.Str("nick"), out inventory)) && !this.inventories.TryGetValue("i:" + c.Str("installationid"), out inventory))
		{
			inventory = new Inventory { Pending = this.settings.InventoryModification ?? string.Empty };
		}
		this.inventories["i:" + c.Str("installationid")] = inventory;
		if (c.Has("nick"))
		{
			this.inventories["n:" + c.Str("nick")] = inventory;
		}
		return inventory;
	}

	private static void Log(Call c, Inventory inventory)
	{
		Console.WriteLine("inventory " + (c.Has("nick") ? c.Str("nick") : c.Str("installationid")) + ": " + inventory + (inventory.Pending.Length > 0 ? " pending " + inventory.Pending : string.Empty));
	}

	/// <summary>How far the server's clock runs ahead of this machine's (ms; --time sets it): a sale window on server time can be reached.</summary>
	public static long ClockOffset;

	/// <summary>The held inventory (empty while none was uploaded) and the pending admin change.</summary>
	public void GetInventory(Call c)
	{
		Inventory inventory = this.InventoryOf(c);
		c.Add(inventory.Stored ? inventory.ToString() : string.Empty, inventory.Pending);
	}

	/// <summary>Replaces the held inventory; an upload of the admin change clears it as pending.</summary>
	public void SetInventory(Call c)
	{
		Inventory inventory = this.InventoryOf(c);
		inventory.Set(c.Str("inventory"));
		if (c.Flag("ismodification"))
		{
			inventory.Pending = string.Empty;
		}
		Store.Log(c, inventory);
	}

	/// <summary>A coin buy: the source items are taken (refused when too few are held), the bought ones added; a grant's
	/// source not yet held (a one-time bonus) is kept as held once.
	/// A transfer sent again (same installation, timestamp and content: the client keeps it until its inventory is next saved) counts once.</summary>
	public void VirtualPurchase(Call c)
	{
		if (this.purchases.Any(p => p["kind"] == "virtualpurchase" && new[] { "installationid", "timestamp", "item", "quantity", "sourceitem", "sourcequantity" }.All(k => p.GetValueOrDefault(k, string.Empty) == c.Str(k))))
		{
			return;
		}
		Inventory inventory = this.InventoryOf(c);
		int cost = c.Int("sourcequantity");
		if (cost > 0 && inventory.Get(c.Str("sourceitem")) < cost)
		{
			c.Fail(Codes.Unknown, "not enough " + c.Str("sourceitem"));
			return;
		}
		if (cost != 0)
		{
			inventory.Add(c.Str("sourceitem"), -cost);
		}
		inventory.Add(c.Str("item"), c.Int("quantity"));
		if (cost == 0 && !inventory.Items.ContainsKey(c.Str("sourceitem")))
		{
			inventory.Add(c.Str("sourceitem"), 1);
		}
		this.Record(c, "virtualpurchase");
		Store.Log(c, inventory);
	}

	/// <summary>A store purchase: each order counts once; the product is added to the inventory.</summary>
	public void Purchase(Call c)
	{
		if (this.purchases.Any(p => p["kind"] == "purchase" && p.ContainsKey("orderid") && p["orderid"] == c.Str("orderid")))
		{
			c.Fail(Codes.Unknown, "order " + c.Str("orderid") + " already counted");
			return;
		}
		Inventory inventory = this.InventoryOf(c);
		inventory.Add(c.Str("itemid"), c.Has("quantity") ? c.Int("quantity") : 1);
		this.Record(c, "purchase");
		Store.Log(c, inventory);
	}

	private void Record(Call c, string kind)
	{
		Dictionary<string, string> record = new Dictionary<string, string>(c.Params);
		record["kind"] = kind;
		this.purchases.Add(record);
	}

	/// <summary>The offers not yet ended, as "(id,title,start,end,active,priority)" records; ended ones are dropped.</summary>
	public void SpecialOffers(Call c)
	{
		long now = Store.Now;
		List<string> records = new List<string>();
		foreach (string offer in this.settings.Offers.ToList())
		{
			string[] f = offer.Split(',');
			long start = f.Length > 1 ? long.Parse(f[1], CultureInfo.InvariantCulture) : now;
			long end = f.Length > 2 ? long.Parse(f[2], CultureInfo.InvariantCulture) : long.MaxValue;
			if (end < now)
			{
				this.settings.Offers.Remove(offer);
				continue;
			}
			records.Add("(" + (records.Count + 1) + "," + f[0] + "," + start + "," + end + "," + (start <= now ? "1" : "0") + "," + (f.Length > 3 ? f[3] : "0") + ")");
		}
		c.Add(string.Join(";", records));
	}
}
