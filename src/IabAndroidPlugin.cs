/*
 * Answers in-app billing commands for an Android build inside ExecuteCommand. A lookup table maps
 * each known command to a reply string that starts with the command name, and unknown commands go
 * to the base class. Initialize stores the listener and sends the init command with the public key
 * and the product list from app configuration. SetProductId keeps the product id so that a later
 * purchase reply can include it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BuildConfiguration;
using Client;
using Testing;

public class IabAndroidPlugin : IabPlugin
{
	/// <summary>
	/// Joins each configured product as Id;Type, with ';' between products. Products p1 of type 0
	/// and p2 of type 1 give "p1;0;p2;1", and no products give an empty string.
	/// </summary>
	protected override string BuildProductList()
	{
		List<XmlInAppProduct> products = AppConfigStore.GetSection<XmlInAppBilling>().GetProducts();
		string text = string.Empty;
		foreach (XmlInAppProduct xmlInAppProduct in products)
		{
			if (text.Length > 0)
			{
				text += ";";
			}
			text = text + xmlInAppProduct.Id + ";";
			text += (int)xmlInAppProduct.Type;
		}
		return text;
	}

	/// <summary>
	/// Builds a getProducts reply. The product list after the prefix is filled only when the
	/// package identifier matches the one written below; otherwise it is empty.
	/// </summary>
	protected string BuildProductsPayload()
	{
		string text = State.ar<ApplicationArguments>().Package.ProductIdentifier + ".";
		string text2 = string.Empty;
		if (text == "com.bratenor.mtb14.")
		{
			// Each entry is a semicolon-separated product record prefixed with the package
			// identifier. It is UTF-8 encoded and then Base64 encoded, so its inner semicolons do
			// not split the outer list.
			string s = text + "credits1;" + '\u20ac' + " 0,89;Coins, coins, coins;10.000 coins;0";
			string text3 = Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
			string s2 = text + "credits2;" + '\u20ac' + " 1,79;Stack of coins;25.000 coins;0";
			string text4 = Convert.ToBase64String(Encoding.UTF8.GetBytes(s2));
			string s3 = text + "credits3;" + '\u20ac' + " 2,49;Pile of coins;40.000 coins;0";
			string text5 = Convert.ToBase64String(Encoding.UTF8.GetBytes(s3));
			string s4 = text + "credits4;" + '\u20ac' + " 3,49;Bucket of Coins;60.000 coins;0";
			string text6 = Convert.ToBase64String(Encoding.UTF8.GetBytes(s4));
			string s5 = text + "credits5;" + '\u20ac' + " 5,49;Chest of coins;100.000 coins;0";
			string text7 = Convert.ToBase64String(Encoding.UTF8.GetBytes(s5));
			string s6 = text + "megapack;" + '\u20ac' + " 5,99;Mega Pack; Indestructible Titanium Skis and all bonus tracks;0";
			string text8 = Convert.ToBase64String(Encoding.UTF8.GetBytes(s6));
			string s7 = text + "levelpack;" + '\u20ac' + " 1,79;Level Pack; All 12 levels instantly unlocked;0";
			string text9 = Convert.ToBase64String(Encoding.UTF8.GetBytes(s7));
			string s8 = text + "bikepack;" + '\u20ac' + " 0,89;Bike Pack; Contains all available bikes;0";
			string text10 = Convert.ToBase64String(Encoding.UTF8.GetBytes(s8));
			string s9 = text + "armorpack;" + '\u20ac' + " 4,49;Armor Pack; Instant full upgrade of the body armor;0";
			string text11 = Convert.ToBase64String(Encoding.UTF8.GetBytes(s9));
			// Entries are joined with ';' in a fixed order that differs from the order in which
			// they are built.
			text2 = string.Concat(new string[]
			{
				text8,
				";",
				text11,
				";",
				text9,
				";",
				text10,
				";",
				text7,
				";",
				text6,
				";",
				text5,
				";",
				text4,
				";",
				text3
			});
		}
		return "getProducts;" + text2;
	}

	protected override string ExecuteCommand(string command, out string result, params string[] args)
	{
		// A new Random on each call supplies the order and consume numbers, from 0 to 9999998,
		// because the upper bound of Next is exclusive.
		System.Random random = new System.Random();
		string text = command;
		if (text != null)
		{
			int index;
			if (IabAndroidPlugin.commandIndices == null)
			{
				// Built once and shared. Init and getProducts both map to index 3, so either one
				// gets the same products reply.
				IabAndroidPlugin.commandIndices = new Dictionary<string, int>(10)
				{
					{
						"loadInventory",
						0
					},
					{
						"deleteInventory",
						1
					},
					{
						"saveInventory",
						2
					},
					{
						IabPlugin.METHOD_INIT,
						3
					},
					{
						IabPlugin.METHOD_GETPRODUCTS,
						3
					},
					{
						"openPurchases",
						4
					},
					{
						IabPlugin.METHOD_PURCHASE,
						5
					},
					{
						IabPlugin.METHOD_CONSUME_PURCHASES,
						6
					},
					{
						IabPlugin.METHOD_RESTORE,
						7
					},
					{
						IabPlugin.METHOD_TERMINATE,
						8
					}
				};
			}
			if (IabAndroidPlugin.commandIndices.TryGetValue(text, out index))
			{
				switch (index)
				{
				case 0:
					result = "loadInventory;";
					// Handled commands give their reply through result and return null.
					return null;
				case 1:
					result = "deleteInventory";
					return null;
				case 2:
					result = "saveInventory";
					return null;
				case 3:
					result = this.BuildProductsPayload();
					return null;
				case 4:
					result = this.GetOpenPurchasesPayload();
					return null;
				case 5:
				{
					// The purchase reply puts the product id saved by SetProductId into a JSON
					// purchase record, which is Base64 encoded like the product entries.
					string orderId = string.Empty + random.Next(0, 9999999);
					string s = string.Concat(new string[]
					{
						"{\"orderId\":\"",
						orderId,
						"\",\"packageName\":\"com.bratenor.sc\",\"productId\":\"",
						this.productId,
						"\",\"purchaseTime\":1363175396000,\"purchaseState\":0,\"developerPayload\":\"47e3b6d02ff773ac\",\"purchaseToken\":\"\"}"
					});
					string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
					result = "purchase;" + payload + ";";
					return null;
				}
				case 6:
					result = "consumePurchases;test.consumable;" + random.Next(0, 9999999);
					return null;
				case 7:
					result = this.GetRestorePayload();
					return null;
				case 8:
					result = IabPlugin.METHOD_TERMINATE;
					return null;
				}
			}
		}
		// Null or unrecognised commands go to the base implementation with an empty argument list.
		return base.ExecuteCommand(command, out result, new string[0]);
	}

	private string GetOpenPurchasesPayload()
	{
		return string.Empty;
	}

	private string GetRestorePayload()
	{
		return string.Empty;
	}

	/// <summary>
	/// Stores the listener in BfF, then sends init with LicenseKeys.PublicKey and the product list
	/// built above.
	/// </summary>
	public override void Initialize(IBillingListener listener)
	{
		base.BfF = listener;
		string text = this.BuildProductList();
		Logger.A(LogCat.PLUGINS, "initializing with items: " + text);
		this.Execute(IabPlugin.METHOD_INIT, new string[]
		{
			LicenseKeys.PublicKey,
			text
		});
	}

	/// <summary>
	/// The local copy is read when a purchase reply is built.
	/// </summary>
	public override void SetProductId(string value)
	{
		this.productId = value;
		base.SetProductId(value);
	}

	private string productId;

	private static Dictionary<string, int> commandIndices;
}
