/*
 * Tests the rule-based parts of the background services through their static entry points, using
 * reflection where those are private: DLC path building and wrapper selection, the lookup order of
 * live asset archives, when the texture cache drops entries, and the fitting and merging of ad
 * polygons. The DLC, live-asset and menu-bar tests change static state in those services, and the
 * live-asset test removes what it added in a finally block. The menu-bar and notification tests
 * construct FrameworkTests so that the shared application exists before they load layouts or
 * configs.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Game2;
using Magic_Application;
using Magic_Application.DlcBundles;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The rules the background services rest on: DLC path chain and wrapper choice, live-asset lookup order,
	// texture cache drop timing, ad polygon fit.
	public class ServicesRulesTests
	{
		private static OneBundleBuildSetup.XmlWrapper Wrapper(string edition, string locale)
		{
			// All wrappers share the id "Ads" and differ only in edition and locale.
			return new OneBundleBuildSetup.XmlWrapper { Id = "Ads", Edition = edition, Locale = locale };
		}

		[Fact]
		public void DlcPathChainGrowsByEditionAndLocaleAndTheWrapperIsChosenByLocaleThenEditionThenOrder()
		{
			// Each step appends the next part to the previous path: DLC/Ads, then .Full, then .DE.
			Assert.Equal(new[] { "DLC/Ads", "DLC/Ads.Full", "DLC/Ads.Full.DE" }, DlcManager.BuildPathChain("Ads", "Full", "DE"));
			// An empty edition repeats the previous path instead of appending, so the locale is
			// added straight to DLC/Ads.
			Assert.Equal(new[] { "DLC/Ads", "DLC/Ads", "DLC/Ads.DE" }, DlcManager.BuildPathChain("Ads", "", "DE"));

			// The static Edition is set by reflection to a package whose PackageId, "game", the
			// wrappers' Edition values are compared with.
			typeof(DlcManager).GetProperty("Edition").SetValue(null, new XmlAppPackage { GameSettings = new XmlGameSettings { PackageId = "game" } });
			PropertyInfo locale = typeof(DlcManager).GetProperty("Locale");
			MethodInfo choose = typeof(DlcManager).GetMethod("GetAvailableWrapper", BindingFlags.NonPublic | BindingFlags.Static);
			OneBundleBuildSetup.XmlWrapper french = Wrapper("", "FR"), plain = Wrapper("game", ""), german = Wrapper("game", "DE"), otherGerman = Wrapper("other", "DE");
			var wrappers = new List<OneBundleBuildSetup.XmlWrapper> { french, plain, german, otherGerman };

			locale.SetValue(null, "DE");
			// With locale DE, the wrapper for this edition and locale wins over otherGerman, which
			// has the same locale but another edition.
			Assert.Same(german, choose.Invoke(null, new object[] { wrappers, "Ads" }));
			// Without a locale, the edition's wrapper without one.
			locale.SetValue(null, "");
			Assert.Same(plain, choose.Invoke(null, new object[] { wrappers, "Ads" }));
			// No locale and edition match: the first in the file.
			locale.SetValue(null, "IT");
			Assert.Same(french, choose.Invoke(null, new object[] { wrappers, "Ads" }));
			// When no wrapper has the requested id, the result is null.
			Assert.Null(choose.Invoke(null, new object[] { wrappers, "Shop" }));
		}

		private static RuntimeFlags.AssetArchive Archive(string name, string text)
		{
			var archive = new RuntimeFlags.AssetArchive();
			// One entry per archive, with the text stored as UTF-8 bytes.
			archive.Entries.Add(new RuntimeFlags.AssetArchive.Entry { Name = name, Data = System.Text.Encoding.UTF8.GetBytes(text) });
			return archive;
		}

		private static string Lookup(string name)
		{
			byte[] bytes = LiveAssetManager.GetAssetBytes(name);
			return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
		}

		[Fact]
		public void LiveAssetsAreLookedUpSessionThenDownloadedThenCachedAndVersionedBeforePlain()
		{
			var lists = new[] { "sessionArchives", "downloadedArchives", "cachedArchives" }
				.Select(f => (List<RuntimeFlags.AssetArchive>)typeof(LiveAssetManager).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).ToArray();
			lists[2].Add(Archive("t-all", "cached"));
			lists[2].Add(Archive("t-cached", "cached"));
			lists[1].Add(Archive("t-all", "downloaded"));
			lists[1].Add(Archive("t-downloaded", "downloaded"));
			// The versioned name "0/t-versioned" sits in the downloaded list, and the plain name
			// is in the cached list.
			lists[1].Add(Archive("0/t-versioned", "version 0"));
			lists[2].Add(Archive("t-versioned", "plain"));
			using (var packed = new MemoryStream())
			{
				// leaveOpen is true so the inner using can close the gzip stream, which writes out
				// all compressed data, while the MemoryStream stays open for ToArray.
				using (var zip = new System.IO.Compression.GZipStream(packed, System.IO.Compression.CompressionMode.Compress, true))
				{
					ProtoBuf.Serializer.Serialize(zip, Archive("t-all", "session"));
				}
				new GameLiveAssetManager().AddSessionAsset(packed.ToArray());
			}
			try
			{
				// The same name exists in all three lists, and the session copy is the one
				// returned.
				Assert.Equal("session", Lookup("t-all"));
				Assert.Equal("downloaded", Lookup("t-downloaded"));
				Assert.Equal("cached", Lookup("t-cached"));
				// The versioned entry is returned instead of the plain one.
				Assert.Equal("version 0", Lookup("t-versioned"));
				Assert.Null(Lookup("t-none"));
			}
			finally
			{
				foreach (List<RuntimeFlags.AssetArchive> list in lists)
				{
					// The lists are static and shared, so every archive whose entries contain "t-"
					// is removed, including the session one, so later tests don't find them.
					list.RemoveAll(a => a.Entries.Any(e => e.Name.Contains("t-")));
				}
			}
		}

		[Fact]
		public void TextureCacheDropsAnEntryOnlyDropAfterSecondsAfterItsLastUserWent()
		{
			var cache = new Caching.TextureCache();
			Physics.TextureEntry entry = cache.GetOrCreate("skin", new Texture2D(1, 1));
			// A second GetOrCreate for the same key returns the existing entry and ignores the
			// texture passed in.
			Assert.Same(entry, cache.GetOrCreate("skin", null));
			var user = new Texture2D(1, 1);
			entry.AddUser(user);
			float now = Time.realtimeSinceStartup;
			// While the entry has a user it stays, even with a dropAfter of 0.
			cache.Update(now + 1, 0f);
			Assert.Same(entry, cache.Find("skin"));
			entry.RemoveUser(user);
			// Released just now: kept while dropAfter has not passed, and an update for a time not after the last is skipped.
			cache.Update(now + 2, 1f);
			Assert.Same(entry, cache.Find("skin"));
			cache.Update(now + 2, -1f);
			Assert.Same(entry, cache.Find("skin"));
			// At now + 3, a second after the update at now + 2, the entry is gone even with the
			// same dropAfter of -1.
			cache.Update(now + 3, -1f);
			Assert.Null(cache.Find("skin"));
		}

		private static AdPolygon Quad(float u0, float v0)
		{
			// World = (1 + 2u, 5, 3v - 1) over the UV square at (u0, v0).
			var poly = new AdPolygon();
			foreach (Vector2 uv in new[] { new Vector2(u0, v0), new Vector2(u0 + 1, v0), new Vector2(u0, v0 + 1), new Vector2(u0 + 1, v0 + 1) })
			{
				poly.points2D.Add(uv);
				poly.points3D.Add(new Vector3(1 + 2 * uv.x, 5, 3 * uv.y - 1));
			}
			return poly;
		}

		[Fact]
		public void AdPolygonMapsCanvasCornersThroughItsFittedUvToWorldMapAndMergesOnlyConnectedPolygons()
		{
			Vector2[] corners = { new Vector2(0, 0), new Vector2(0.5f, 0), new Vector2(0, 0.5f), new Vector2(0.5f, 0.5f) };
			List<Vector3> world = Quad(0, 0).CalcWorldRect(corners);
			// Canvas corner (0,0) maps to u = 0, v = 0, which is world (1, 5, -1).
			Assert.Equal(new Vector3(1, 5, -1), world[0]);
			// Corner (0.5, 0.5) gives 1 + 2 × 0.5 = 2 and 3 × 0.5 - 1 = 0.5.
			Assert.Equal(new Vector3(2, 5, 0.5f), world[3]);
			// A polygon in UV tile (2, 0) gets the canvas corners shifted into its tile.
			Assert.Equal(new Vector3(5, 5, -1), Quad(2, 0).CalcWorldRect(corners)[0]);

			AdPolygon poly = Quad(0, 0);
			AdPolygon neighbour = Quad(0, 0);
			AdPolygon far = Quad(2, 0);
			Assert.True(poly.TryMergeWith(ref neighbour));
			// Merging a polygon with its identical neighbour joins their points, 4 + 4 = 8.
			Assert.Equal(8, poly.points3D.Count);
			// The polygon in tile (2, 0) covers world x from 5 to 7, apart from the merged one's 1
			// to 3, so the merge is refused.
			Assert.False(poly.TryMergeWith(ref far));
		}
	
		private static State BarState(string name)
		{
			// The framework tests' application (their static constructor makes it) reads layouts.
			new FrameworkTests();
			State state = new GameObject(name).AddComponent<State>();
			// Each state gets its own copy of the main menu layout, which contains the
			// CanvasMenuBar control that BarShown checks.
			Magic.Gui.Unity.Reader.GuiReader.LoadState(state, "StateMenuMain", null);
			return state;
		}

		private static bool BarShown(State state)
		{
			// A bar counts as shown when that canvas is visible.
			return state.RootControl.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasMenuBar").Visible;
		}

		[Fact]
		public void OnlyTheNewestMenuBarShowsUnlessAModalOrLastBarHoldsTheScreen()
		{
			MenuBarManager bars = new GameObject("bars").AddComponent<MenuBarManager>();
			bars.a();
			State first = BarState("first"), second = BarState("second"), modal = BarState("modal"), later = BarState("later");
			bars.RegisterState(first);
			bars.RegisterState(second);
			Assert.False(BarShown(first));
			// Only the most recently registered bar is visible; the earlier one is hidden.
			Assert.True(BarShown(second));
			bars.UnregisterState(second);
			// Unregistering the newest bar shows the one registered before it again.
			Assert.True(BarShown(first));
			// A modal bar keeps the bars registered after it hidden; so does a last bar.
			modal.IsModal = true;
			bars.RegisterState(modal);
			bars.RegisterState(later);
			Assert.True(BarShown(modal));
			Assert.False(BarShown(later));
			bars.UnregisterState(modal);
			bars.UnregisterState(later);
			bars.UnregisterState(first);
			// first is unregistered and registered again so that it is registered with LastMenuBar
			// set.
			first.LastMenuBar = true;
			bars.RegisterState(first);
			bars.RegisterState(later);
			Assert.True(BarShown(first));
			Assert.False(BarShown(later));
		}
	
		[Fact]
		public void ScheduledNotificationsGoToThePushHostOneEntryAnIdAndAreCancelledByPrefix()
		{
			new FrameworkTests();
			// A default user config is selected first, because the scheduled notifications are
			// kept in it.
			State.ar<UserConfigManager>().SelectDefaultUserConfig();
			PushMessageAndroidManager push = new GameObject("push").AddComponent<PushMessageAndroidManager>();
			int before = Plugins.NativeHost.Calls.Count;
			push.ScheduleNotification("saleend1", 60, "ticker", "title", "message");
			push.ScheduleNotification("newtrack2", 120, "ticker", "title", "message");
			// Scheduling the same id again replaces its entry instead of adding one, so the list
			// stays at two ids in first-scheduled order.
			push.ScheduleNotification("saleend1", 30, "ticker", "title", "again");
			var config = State.ar<UserConfigManager>().Config;
			Assert.Equal(new[] { "saleend1", "newtrack2" }, config.ScheduledNotifications.Select(n => n.Id));
			// The same id keeps its request code.
			Assert.Equal("PushMessagePlugin.schedule(1,ticker,title,again,30)", Plugins.NativeHost.Calls.Last().ToString());
			// The prefix "sale" matches only saleend1, and its cancel call carries the last
			// ticker, title and message scheduled.
			push.CancelNotificationsWithPrefix("sale");
			Assert.Equal("PushMessagePlugin.cancelSchedule(1,ticker,title,again)", Plugins.NativeHost.Calls.Last().ToString());
			// The three schedules and the one cancel are expected to make four native calls in
			// all.
			Assert.Equal(4, Plugins.NativeHost.Calls.Count - before);
		}
}
}
