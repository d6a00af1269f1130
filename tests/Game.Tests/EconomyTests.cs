using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using BuildConfiguration;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Jobs 73-79: prices, sales, the shop, coin buys, store purchases, inventory sync and outfit packs.
	public class EconomyTests
	{
		static EconomyTests()
		{
			PlayerLoopHost.SetAssetsRoot(Path.Combine(PlayerRun.Root, "Assets"));
			if (!AppConfigStore.IsLoaded())
			{
				PlayerLoopHost.SetDataPath(PlayerRun.NewDataDir());
				AppConfigStore.Load();
			}
			State.ar<ApplicationArguments>().SelectSavedApplicationArguments();
		}

		// From the start: the shop opens; too few coins lead to the coins page; a store purchase is refused;
		// coin buys (a pack, the premium track) are confirmed and spend coins on the client and the server; the pack opens.
		[Fact]
		public void ShopFromTheStartBuysWithCoinsRefusesTheStoreAndOpensAPack()
		{
			using (Process server = PlayerRun.StartServer(out string serverArgument, out Task<string> serverLog))
			{
				string updateServer = "-updateserver http://" + serverArgument.Substring("-server ".Length);
				string output = PlayerRun.Play(PlayerRun.NewDataDir(), "frames 900;tap 512 420;frames 30;click 580 395;frames 30;screen"
					+ ";click 512 584;frames 30;screen;click 212 455;frames 30;screen;click 512 584;frames 10"
					+ ";tap 602 105;frames 30;click 280 395;frames 30;screen;click 360 594;frames 60;screen"
					+ ";click 580 395;frames 30;click 360 594;frames 60;screen;click 220 255;frames 60;screen",
					serverArgument, updateServer);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("Label [372 370 130 40] \"960\"", screens[0]);
				Assert.Contains("Not enough coins", screens[0]);
				Assert.Contains("\"(*) Coins\"", screens[1]);
				Assert.Contains("Payment is not available.", screens[2]);
				Assert.Contains("Label [242 414 200 40] \"200\"", screens[3]);
				Assert.Contains("Label [788 24 120 32] \"300\"", screens[4]);
				Assert.Contains("\"Owned: 1\"", screens[4]);
				// The premium track is an item named as the track, bought with coins.
				Assert.Contains("Label [788 24 120 32] \"50\"", screens[5]);
				Assert.Contains("You opened Outfit pack", screens[6]);
				Assert.Contains("\"Owned: 0\"", screens[6]);
				Assert.DoesNotContain("Exception", output);
				Assert.Contains("c,300,OutfitPack2,1,", serverLog.Result);
				Assert.Contains("c,50,OutfitPack2,1,Track3,1,", serverLog.Result);
				Assert.Contains("virtualpurchase", serverLog.Result);
			}
		}

		// The store stand-in takes no payment; when this test's own call makes it answer paid, the product's items are granted.
		[Fact]
		public void AStorePurchaseIsGrantedOnlyWhenTheStoreAnswersPaid()
		{
			State.ar<ProfileManager>().SelectDefaultProfile();
			IabAndroidManager iab = State.ar<IabAndroidManager>();
			iab.Setup();
			iab.Initialize();
			Assert.Contains(iab.Products, p => p.ProductId == "coins1000");
			int coins = iab.Inventory.GetItems().Get("c");
			iab.SetPluginKey("coins1000");
			Assert.Equal(coins, iab.Inventory.GetItems().Get("c"));
			Assert.DoesNotContain(iab.Inventory.GetPurchases(), p => p.ProductId == "coins1000");

			string receipt = "{\"orderId\":\"order-1\",\"productId\":\"coins1000\",\"purchaseTime\":1}";
			Plugins.NativeHost.SetAnswer("IabAndroidPlugin", "purchase", "purchase;" + Convert.ToBase64String(Encoding.UTF8.GetBytes(receipt)) + ";signature");
			try
			{
				iab.SetPluginKey("coins1000");
			}
			finally
			{
				Plugins.NativeHost.SetAnswer("IabAndroidPlugin", "purchase", null);
			}
			Assert.Equal(coins + 1000, iab.Inventory.GetItems().Get("c"));
			Assert.Contains(iab.Inventory.GetPurchases(), p => p.ProductId == "coins1000");
			Assert.Contains(Plugins.NativeHost.Calls, c => c.Plugin == "IabAndroidPlugin" && c.Call == "purchase" && c.Args[0] == "coins1000");

			// A restore asks the store, which restores nothing.
			int purchases = iab.Inventory.GetPurchases().Count;
			iab.ResetPlugin();
			Assert.Contains(Plugins.NativeHost.Calls, c => c.Plugin == "IabAndroidPlugin" && c.Call == "restore");
			Assert.Equal(purchases, iab.Inventory.GetPurchases().Count);
			Assert.Equal(coins + 1000, iab.Inventory.GetItems().Get("c"));
		}

		[Fact]
		public void SaleWindowsRunOnServerTimeAndDiscountRounds()
		{
			DateTime start = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
			XmlInAppSale sale = new XmlInAppSale { StartTimestampUtc = new DateTimeOffset(start).ToUnixTimeMilliseconds(), DurationInHours = 1.5f, Discount = 25 };
			Assert.True(sale.StartsInFuture(start.AddSeconds(-1)));
			Assert.True(sale.IsRunning(start) && sale.IsRunning(start.AddMinutes(90)));
			Assert.True(sale.HasEnded(start.AddMinutes(90).AddSeconds(1)));
			Assert.Equal(TimeSpan.FromMinutes(30), sale.GetCountdown(start.AddHours(1)));
			Assert.Equal(149, sale.ApplyDiscount(199));
			XmlInAppSale forever = new XmlInAppSale { StartTimestampUtc = -1, Discount = 20, DiscountBadge = 30 };
			Assert.True(forever.IsRunning(start) && !forever.HasEnded(start.AddYears(5)));
			Assert.Equal(30, forever.GetDiscountValue());
		}

		// Bundle: the sum of item price x quantity, less a running sale; a fixed bundle price shows the badge's old price.
		[Fact]
		public void ItemAndBundlePricesComeFromTheEconomyAndTheSales()
		{
			EconomyManager economy = State.ar<EconomyManager>();
			// As when the live assets are in: the economy section is read.
			bool handled = false;
			economy.HandleMessage(new LiveAssetManager.ArchiveLoadedMessage(), ref handled);
			Assert.Equal(100, economy.GetItemPrice("XpBooster1").Coins);
			EconomyManager.PriceQuote bundle = economy.GetItemPrice("ProBundle");
			Assert.Equal(960, bundle.Coins);
			Assert.Equal(1200, bundle.DiscountAmount);
			Assert.Equal(0, economy.GetItemPrice("NoSuchItem").Coins);
		}

		[Fact]
		public void ServerInventoryStringsReadAndWriteWithTheStateLast()
		{
			string state;
			InAppInventoryItems items = InAppInventoryItems.DeserializeFromServer("c,500,SkiAnalyzer,1,S1", out state);
			Assert.Equal("S1", state);
			Assert.Equal(500, items.Get("c"));
			Assert.Equal("c,500,SkiAnalyzer,1,S1", items.SerializeForServer("S1"));
			// A missing state reads as empty; an unreadable count is skipped.
			items = InAppInventoryItems.DeserializeFromServer("c,x,d,2", out state);
			Assert.Equal(string.Empty, state);
			Assert.False(items.ContainsKey("c"));
			Assert.Equal(2, items.Get("d"));

			// Local changes are deltas on the server state until a send succeeds; the admin change "*" wipes first.
			InAppInventoryItems inventory = new InAppInventoryItems();
			inventory.SetFromServer(InAppInventoryItems.DeserializeFromServer("c,500,", out state));
			inventory.AddItem("c", -200);
			Assert.Equal(300, inventory.Get("c"));
			Assert.True(inventory.HasLocalChanges);
			inventory.OnSendSuccess();
			Assert.False(inventory.HasLocalChanges);
			Assert.Equal(300, inventory.Get("c"));
			inventory.ApplyAdminModification(InAppInventoryItems.DeserializeFromServer("*,1,c,50,", out state));
			Assert.Equal("c,50,", inventory.SerializeForServer(string.Empty));
		}
	}
}
