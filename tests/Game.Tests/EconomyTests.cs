using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using BuildConfiguration;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Prices, sales, the shop, coin buys, store purchases, inventory sync and outfit packs.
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

		// From the start: the shop opens; too few coins lead to the coins page; a store purchase is refused (its message stays until OK);
		// a pack bought with coins spends them on the client and the server; it opens, and OK goes back to the shop.
		// Set up again on a new server that holds no inventory, the local one is uploaded and its coins are kept.
		[Fact]
		public void ShopFromTheStartBuysWithCoinsRefusesTheStoreAndOpensAPack()
		{
			string data = PlayerRun.NewDataDir();
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> serverLog))
			{
				string output = PlayerRun.Play(data, "frames 900;tap 512 420;frames 30;click 580 395;frames 30;screen"
					+ ";click 512 584;frames 30;screen;click 212 455;frames 30;screen;click 512 499;frames 10"
					+ ";tap 602 105;frames 30;click 280 395;frames 30;screen;click 360 594;frames 60;screen"
					+ ";click 220 255;frames 60;screen;click 512 640;frames 30;screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("Label [372 370 130 40] \"960 (disabled)\"", screens[0]);
				Assert.Contains("Not enough coins", screens[0]);
				Assert.Contains("\"(*) Coins\"", screens[1]);
				Assert.Contains("Payment is not available.", screens[2]);
				Assert.Contains("Label [242 414 200 40] \"200\"", screens[3]);
				Assert.Contains("Label [788 24 120 32] \"300\"", screens[4]);
				Assert.Contains("\"Owned: 1\"", screens[4]);
				Assert.Contains("You opened Outfit pack", screens[5]);
				Assert.DoesNotContain("You opened Outfit pack", screens[6]);
				Assert.Contains("\"Owned: 0\"", screens[6]);
				// Page two of the items (one page, 900, along): its first card where the first page's is.
				Assert.Contains("Label [972 275 280 30] \"Early-access track\"", screens[6]);
				Assert.DoesNotContain("Exception", output);
				Assert.Contains("c,300,OutfitPack2,1,", serverLog.Result);
				Assert.Contains("virtualpurchase", serverLog.Result);
			}
			string config = File.ReadAllText(Path.Combine(data, "UserConfig.xml"));
			Assert.Contains("InstallationDeviceRegistered=\"true\"", config);
			File.WriteAllText(Path.Combine(data, "UserConfig.xml"), config.Replace("InstallationDeviceRegistered=\"true\"", "InstallationDeviceRegistered=\"false\""));
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> serverLog))
			{
				string again = PlayerRun.Play(data, "frames 900;screen", args);
				server.Kill();
				Assert.Contains("Label [788 24 120 32] \"300\"", again);
				Assert.Contains("setinventory", serverLog.Result);
			}
		}

		// From the track list (local calendar): the locked premium track's Buy asks, and a yes buys it with coins.
		[Fact]
		public void APremiumTrackIsBoughtWithCoinsFromTheTrackList()
		{
			string data = PlayerRun.NewDataDir();
			File.WriteAllText(Path.Combine(data, "ApplicationSettings.xml"), "<ApplicationSettings><GsRuntimeFlags><boolean>true</boolean><boolean>false</boolean><boolean>true</boolean></GsRuntimeFlags></ApplicationSettings>");
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> serverLog))
			{
				string output = PlayerRun.Play(data, "frames 900;tap 512 290;frames 60;tap 1112 540;frames 150;tap 792 585;frames 30;screen;tap 362 594;frames 150;screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("\"Premium track\"", screens[0]);
				Assert.Contains("Label [242 414 200 40] \"250\"", screens[0]);
				Assert.Contains("Label [788 24 120 32] \"250\"", screens[1]);
				Assert.Contains("c,250,Track1,1,Track2,1,Gro,1,Track3,1,", serverLog.Result);
			}
		}

		// On a server whose clock is inside the config's sale window (Track4's offer, 30%), the menu suggests the new sale;
		// Shop opens the shop in the menu bar, whose Restore (editor) shows its progress, then the store's later answer until OK;
		// the shop's Back returns to the main menu.
		[Fact]
		public void ASaleRunningOnServerTimeIsSuggestedAndTheShopGoesBack()
		{
			using (Process server = AccountTests.StartServer(out string[] args, out Task<string> serverLog, "--time 2030-06-02T00:00:00Z"))
			{
				string output = PlayerRun.PlayInEditor(PlayerRun.NewDataDir(), "frames 900;screen;tap 392 474;frames 30;screen"
					+ ";tap 918 728;frames 1;screen;frames 1;screen;tap 512 499;frames 5;tap 106 728;frames 30;screen", args);
				server.Kill();
				string[] screens = output.Split("ok screen");
				Assert.Contains("\"New sales in the shop: up to 30% off!\"", screens[0]);
				Assert.Contains("\"(*) Bundles\"", screens[1]);
				Assert.Contains("\"Restoring your purchases...\"", screens[2]);
				Assert.Contains("\"Your purchases were restored.\"", screens[3]);
				Assert.Contains("Button [312 370 400 70] \"Shop\"", screens[4]);
				Assert.DoesNotContain("Bundles", screens[4]);
			}
		}

		// The store stand-in takes no payment; when this test's own call makes it answer paid, the product's items are granted.
		[Fact]
		public void AStorePurchaseIsGrantedOnlyWhenTheStoreAnswersPaid()
		{
			State.ar<ProfileManager>().SelectDefaultProfile();
			IabAndroidManager iab = State.ar<IabAndroidManager>();
			iab.Setup();
			// The store answers after each call, on a later frame (its plugin's update).
			IabAndroidPlugin store = State.ar<IabAndroidPlugin>();
			iab.Initialize();
			store.UpdateOrdered();
			Assert.Contains(iab.Products, p => p.ProductId == "coins1000");
			int coins = iab.Inventory.GetItems().Get("c");
			iab.SetPluginKey("coins1000");
			store.UpdateOrdered();
			Assert.Equal(coins, iab.Inventory.GetItems().Get("c"));
			Assert.DoesNotContain(iab.Inventory.GetPurchases(), p => p.ProductId == "coins1000");

			string receipt = "{\"orderId\":\"order-1\",\"productId\":\"coins1000\",\"purchaseTime\":1}";
			Plugins.NativeHost.SetAnswer("IabAndroidPlugin", "purchase", "purchase;" + Convert.ToBase64String(Encoding.UTF8.GetBytes(receipt)) + ";signature");
			try
			{
				iab.SetPluginKey("coins1000");
				store.UpdateOrdered();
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
			store.UpdateOrdered();
			Assert.Contains(Plugins.NativeHost.Calls, c => c.Plugin == "IabAndroidPlugin" && c.Call == "restore");
			Assert.Equal(purchases, iab.Inventory.GetPurchases().Count);
			Assert.Equal(coins + 1000, iab.Inventory.GetItems().Get("c"));
		}

		// The outfit pack's draw: the pack's "items" count of unowned outfits, none twice; what is missing comes as coins,
		// the pack's price split over its items (200 / 2 = 100 each).
		[Fact]
		public void AnOutfitPackDrawsUnownedOutfitsOnceAndTopsUpWithCoins()
		{
			State.ar<ProfileManager>().SelectDefaultProfile();
			IabAndroidManager iab = State.ar<IabAndroidManager>();
			iab.Setup();
			iab.Initialize();
			EconomyManager economy = State.ar<EconomyManager>();
			bool handled = false;
			economy.HandleMessage(new LiveAssetManager.ArchiveLoadedMessage(), ref handled);
			State.ar<GameArgumentsBase>().Edition = AppConfigStore.GetSection<XmlAppSectionEditions>().Editions[0];
			State.ar<UserConfigManager>().SelectDefaultUserConfig();
			State.ar<UserConfigManager>().Config.Language = "en";
			Game2.InAppInventory inventory = iab.Inventory;
			string[] outfits = AppConfigStore.GetSection<XmlInAppBilling>().GetItems().FindAll(it => it.HasParameter("avatar")).ConvertAll(it => it.Id).ToArray();
			Assert.Equal(4, outfits.Length);
			foreach (string outfit in outfits)
			{
				inventory.ConsumeItem(outfit, inventory.GetItems().Get(outfit));
			}
			inventory.TransferItem("c", 0, "OutfitPack2", 3, false);

			StateGameOpenOutfitPack pack = State.ar<StateGameOpenOutfitPack>();
			typeof(StateGameOpenOutfitPack).GetField("Economy", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pack, economy);
			typeof(StateGameOpenOutfitPack).GetField("Billing", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(pack, iab);
			// The framework tests' application (their static constructor makes it) reads layouts.
			new FrameworkTests();
			Magic.Gui.Unity.Reader.GuiReader.LoadState(pack, "StateGameOpenOutfitPack", null);
			int coins = inventory.GetItems().Get("c");
			Func<int> open = delegate
			{
				pack.SetSelectedItem(AppConfigStore.GetSection<XmlInAppBilling>().GetItems().Find(it => it.Id == "OutfitPack2"));
				typeof(StateGameOpenOutfitPack).GetMethod("PurchaseSelected", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pack, null);
				return outfits.Count(inventory.HasItem);
			};
			Assert.Equal(2, open());
			Assert.Equal(coins, inventory.GetItems().Get("c"));
			// One outfit left: it comes with 100 coins; then only coins.
			inventory.TransferItem("c", 0, outfits.First(it => !inventory.HasItem(it)), 1, false);
			Assert.Equal(4, open());
			Assert.Equal(coins + 100, inventory.GetItems().Get("c"));
			Assert.Equal(4, open());
			Assert.Equal(coins + 300, inventory.GetItems().Get("c"));
			Assert.Equal(0, inventory.GetItems().Get("OutfitPack2"));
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

		// The counts live on the base class: the copy the admin change is applied to and the saved inventory keep them,
		// also once a registered player's items (keyed by the nickname) take the server's copy.
		[Fact]
		public void AnInventoryCopyAndItsSaveKeepTheCounts()
		{
			string state;
			InAppInventoryItems items = InAppInventoryItems.DeserializeFromServer("c,500,", out state);
			Assert.Equal("c,500,", Client.Logger.Clone<InAppInventoryItems>(items).SerializeForServer(string.Empty));
			Game2.InAppInventory inventory = new Game2.InAppInventory("saver_24");
			inventory.GetItems().OnRenamed("saver_24");
			inventory.GetItems().SetFromServer(InAppInventoryItems.DeserializeFromServer("c,500,OutfitPack2,0", out state));
			inventory.GetItems().AddItem("c", -200);
			Api.Requests.InventorySerializer serializer = new Api.Requests.InventorySerializer("saver_24", false);
			InAppInventoryItems loaded = serializer.A<Game2.InAppInventory>(serializer.A(inventory)).GetItems();
			Assert.Equal("c,300,OutfitPack2,0,", loaded.SerializeForServer(string.Empty));
			Assert.True(loaded.HasLocalChanges);
		}
	}
}
