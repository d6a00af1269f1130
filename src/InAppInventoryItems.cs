/*
 * Holds item counts for InAppInventory on top of XmlDictServerSync, and converts them to and from
 * a comma-separated server form of alternating key and count, followed by a trailing economy state
 * value. Admin modifications may carry a "*" key, which clears the table before the other entries
 * are applied.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.IO;
using Client;
using UnityEngine;

[ObfuscatorSkipXmlTypeAttribute, ProtoContract]
public class InAppInventoryItems : XmlDictServerSync
{
	public InAppInventoryItems() : base("InAppInventoryItems", string.Empty, null)
	{
	}

	public InAppInventoryItems(string id) : base(id, string.Empty, null)
	{
	}

	public void ApplyAdminModification(InAppInventoryItems inventoryItems)
	{
		// The "*" key only triggers clearing and is never written itself; e.g. an admin set of "*"
		// and gems 5 clears the table, then applies gems 5.
		if (inventoryItems.ContainsKey("*"))
		{
			Clear();
		}
		foreach (string key in inventoryItems.Keys)
		{
			if (!key.Equals("*"))
			{
				int quantity = inventoryItems.Get(key);
				AddItem(key, quantity);
			}
		}
	}

	public static InAppInventoryItems DeserializeFromServer(string serialized, out string economyState)
	{
		InAppInventoryItems result = new InAppInventoryItems();
		string[] array = serialized.Split(new char[]
		{
			','
		});
		int index = 0;
		// Pairs are read while at least two tokens remain; a pair with an unparsable count is
		// logged and skipped. E.g. "gems,5,coins,3,v7" yields gems 5, coins 3 and economy state
		// "v7".
		while (index + 1 < array.Length)
		{
			string text = array[index];
			string s = array[index + 1];
			int quantity;
			if (!int.TryParse(s, out quantity))
			{
                Logger.a("23" + serialized);
			}
			else
			{
				result.Set(text, quantity);
			}
			index += 2;
		}
		// An even token count leaves no trailing value: e.g. "gems,5" ends with index 2, equal to
		// the length, so the failure is logged and the economy state is empty while the parsed
		// items are still returned.
		if (index >= array.Length)
		{
            Logger.a("failed to deserialize InAppInventoryItems '" + serialized + "24");
			economyState = string.Empty;
		}
		else
		{
			economyState = array[index];
		}
		return result;
	}

	/// <summary>
	/// Adds up the counts of every key starting with the prefix; no matching keys give 0.
	/// </summary>
	public int GetItemsQuantity(string prefix)
	{
		List<string> keysThatStartsWith = GetKeysThatStartsWith(prefix);
		int total = 0;
		foreach (string key in keysThatStartsWith)
		{
			total += Get(key);
		}
		return total;
	}

	/// <summary>
	/// Every pair ends with a comma, so the economy state is always the final token, the form
	/// DeserializeFromServer reads; e.g. gems 5 with state "v7" becomes "gems,5,v7".
	/// </summary>
	public string SerializeForServer(string economyState)
	{
		StringWriter stringWriter = new StringWriter();
		foreach (string key in Keys)
		{
			stringWriter.Write(key);
			stringWriter.Write(",");
			stringWriter.Write(Get(key));
			stringWriter.Write(",");
		}
		stringWriter.Write(economyState);
		return stringWriter.ToString();
	}

    public void AddItem(string key, int quantity)
    {
        Set(key, quantity);
    }
}
