/*
 * Builds and manages the swipeable pages for one shop catalog. The constructor runs Build at once,
 * which checks the layout, filters the catalog's products and items against ownership, price,
 * sale, starter-pack and track rules, then cuts the remaining list into ArticleList pages added to
 * the swipe content. After that, ShowPages and HidePages attach or detach the page canvases.
 * Update, UpdatePages, LayoutPages and DeactivateAllPanels forward to every page in order, and the
 * Find methods search the pages for an article id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Client;

using Magic.Gui.Unity.Controls;

using UnityEngine;

namespace App.Experience
{
	public class ShopPageCatalog
	{
		private const string ItemsParameter = "items";
		public bool IsReady;
		public XmlShopCatalog Catalog;
		/// <summary>
		/// Working list that Build fills, filters and then consumes page by page, so it is empty
		/// after construction.
		/// </summary>
		private List<XmlShopArticle> articles = new List<XmlShopArticle>();
		private bool             shown;
		private Canvas pageCanvas;
		private Canvas swipeContent;
		/// <summary>
		/// The price and ownership lookups are stored as delegates that Build uses when filtering
		/// items.
		/// </summary>
		private Func<XmlInAppItem, int>    coinPriceOf;
		private Func<XmlInAppItem, bool>   isOwned;
		private List<ArticleList>         pages;
		private Control          rootControl;
		private State            state;



		public ShopPageCatalog(State state, XmlShopCatalog catalog)
		{
			// Both delegates, the state and the root control must be set before Build runs, since
			// Build uses them.
			this.isOwned = (XmlInAppItem x) =>
			{
				return State.ar<IabManager>().Inventory.A().Get(x.Id) > 0;
			}
			;
			this.coinPriceOf = (XmlInAppItem x) =>
			{
				return State.ar<EconomyManager>().GetItemPrice(x.Id).Coins;
			}
			;
			this.state = state;
			this.rootControl = state.RootControl;
			this.Catalog = catalog;
			this.Build();
		}


		public int PageCount()
		{
			return this.pages.Count;
		}


		/// <summary>
		/// Adds each page canvas to the swipe content in page order, with no check for pages that
		/// are already shown.
		/// </summary>
		public void ShowPages()
		{
			foreach (ArticleList current in this.pages)
			{
				this.swipeContent.AddChild(current.GetCanvas());
			}
			this.shown = true;
		}
		
		
		/// <summary>
		/// Detaches every page canvas and then calls C(null) on it.
		/// </summary>
		public void HidePages()
		{
			foreach (ArticleList current in this.pages)
			{
				current.GetCanvas().Remove();
				current.GetCanvas().C(null);
			}
			this.shown = false;
		}
		
		
		public void DeactivateAllPanels()
		{
			foreach (ArticleList current in this.pages)
			{
				foreach (ArticlePanelBase current2 in current.GetArticles())
				{
					current2.OnDeactivated();
				}
			}
		}


		/// <summary>
		/// Select is evaluated lazily, so pages are searched in order and the search stops at the
		/// first page whose FindArticle returns a panel; the result is null when no page has the
		/// id.
		/// </summary>
		public ArticlePanelBase FindPanel(string pId)
		{
			return (from p in this.pages.Select(
				(ArticleList x) =>
				{
					return x.FindArticle(pId);
				}
			)
			        where p != null
			        select p).FirstOrDefault<ArticlePanelBase>();
		}


		/// <summary>
		/// The cast is applied to the first match, so the result is null when that panel is not a
		/// ShopItemState.
		/// </summary>
		public ShopItemState FindView(string pId)
		{
			return (from x in (from p in this.pages.Select(
				(ArticleList page) =>
				{
					return page.FindArticle(pId);
				}
			)
			                   where p != null
			                   select p)
			        select x as ShopItemState).FirstOrDefault<ShopItemState>();
		}


		public ArticleList FindPageByCanvas(Canvas pCard)
		{
			return this.pages.Find((ArticleList x) =>
			                    {
				return x.GetCanvas().Equals(pCard);
			}
			);
		}


		public ArticleList FindPageContaining(string pId)
		{
			return this.pages.Find((ArticleList x) =>
			                    {
				return x.FindArticle(pId) != null;
			}
			);
		}


		/// <summary>
		/// Same search as FindView, but cast to ProductArticleState.
		/// </summary>
		public ProductArticleState FindSpecialPanel(string pId)
		{
			return (from x in (from p in this.pages.Select(
				(ArticleList page) =>
				{
					return page.FindArticle(pId);
				}

			)
			                   where p != null
			                   select p)
			        select x as ProductArticleState).FirstOrDefault<ProductArticleState>();
		}

		public ArticleList FirstPage()
		{
			if (this.pages.Count > 0)
			{
				return this.pages[0];
			}
			return null;
		}
		
		public bool IsShown()
		{
			return this.shown;
		}
		
		
		/// <summary>
		/// Each page is passed its own index, so the third page gets 2.
		/// </summary>
		public void LayoutPages()
		{
			if (this.pages.Count == 0)
			{
				return;
			}
			for (int i = 0; i < this.pages.Count; i++)
			{
				this.pages[i].SetScale(i);
			}
		}
		
		
		public void Update()
		{
			for (int i = 0; i < this.pages.Count; i++)
			{
				this.pages[i].Update();
			}
		}
		
		public void UpdatePages()
		{
			for (int i = 0; i < this.pages.Count; i++)
			{
				this.pages[i].RefreshArticles();
			}
		}



		private void RemoveOwnedStarterPack()
		{
			if (this.Catalog.Category != XmlShopCategory.BUNDLES)
			{
				return;
			}

			XmlInAppArticle xmlInAppArticle = (from x in BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetArticles()
			                                   where x.Alias.Equals ("Starter")
			                                   select x).FirstOrDefault<XmlInAppArticle>();
			if (xmlInAppArticle == null)
			{
				return;
			}

			XmlInAppArticle xmlInAppArticle2 = (from x in BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetArticles()
			                                    where x.Alias.Equals ("RealCurrencyPurchaseCount")
			                                    select x).FirstOrDefault<XmlInAppArticle>();

			bool alreadyPurchasedStarterPack = State.ar<IabManager>().Inventory.a(xmlInAppArticle2.Id);

			if (alreadyPurchasedStarterPack)
			{
				this.articles.RemoveAll((XmlShopArticle p) => p.Id.Equals(xmlInAppArticle.Id, StringComparison.CurrentCultureIgnoreCase));
			}
		}


		/// <summary>
		/// Keeps only the weatherman articles that belong to a running track. With no weatherman
		/// articles it returns before sorting. Otherwise the non-qualifier track entries are kept,
		/// and when server time has been received, those whose LocalEndDate is at or before the
		/// current server UTC time are dropped; without server time none are dropped by date.
		/// </summary>
		private void RemoveEndedTrackArticles()
		{
			StateServerTimeManager serverTime = State.ar<StateServerTimeManager>();
			EconomyManager economy        = State.ar<EconomyManager>();
			List<XmlShopArticle> list = this.articles.FindAll((XmlShopArticle x) =>
			                                            {
				return x.Item != null && economy.IsWeathermanArticle((XmlInAppArticle)x.Item);
			}
			);

			if (list.Count == 0)
			{
				return;
			}

			List<XmlTrackActivatorEntry> source = State.ar<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks.ToList<XmlTrackActivatorEntry>();
			List<XmlTrackActivatorEntry> list2  = source.FindAll((XmlTrackActivatorEntry x) =>
			                                                     {
				return !x.IsQualifier;
			}
			);
			if (serverTime.Received)
			{
				list2.RemoveAll((XmlTrackActivatorEntry x) =>
				                {
					return serverTime.CurrentServerTimeUtc >= x.LocalEndDate;
				}
				);
			}

			List<XmlShopArticle> ts = new List<XmlShopArticle>();
			// Each remaining track is mapped to its name and matched to the first weatherman
			// article whose track parameter equals that name; with articles for tracks A and B and
			// only A still running, B's article is removed below.
			foreach (XmlTrackActivatorEntry xmlTrackActivatorEntry in list2)
			{
				string trackId = State.ar<GameArgumentsBase>().GetTrackNameById(xmlTrackActivatorEntry.TrackId);
				XmlShopArticle xmlShopArticle = list.Find((XmlShopArticle x) =>
				                                          {
					return x.Item != null && x.Item.Parameters["track"].Equals(trackId);
				}
				);
				if (xmlShopArticle != null)
				{
					ts.Add(xmlShopArticle);
				}
			}
			this.articles.RemoveAll((XmlShopArticle x) =>
			                  {
				return x.Item != null && economy.IsWeathermanArticle((XmlInAppArticle)x.Item) && !ts.Contains (x);
			}
			);

			// The surviving articles are reordered by the comparer, which sets their page
			// placement, since pages are cut from the front of this list.
			Ghosts.ShopArticleComparer t = new Ghosts.ShopArticleComparer ();
			this.articles.Sort (t);
			t = null;
		}


		private void Build()
		{
			// All CanvasArticle cards under the page canvas and the info canvas are disabled
			// before any paging.
			Canvas page = this.rootControl.GetControlById<Canvas>("CanvasSwipeContent");
			this.swipeContent = page;
			this.pageCanvas = this.rootControl.GetControlById<Canvas>("CanvasPage");
			Canvas canvas  = this.rootControl.GetControlById<Canvas>("CanvasInfo");
			List<Canvas> list = (from c in this.pageCanvas.FindAll<Canvas>("CanvasArticle").Cast<Canvas>()
			                     select c).ToList<Canvas>();
			foreach (Canvas current in list)
			{
				current.Enabled = false;
			}
			canvas.Enabled = false;


			// Missing layout pieces are only logged; construction goes on.
			if (this.swipeContent == null || this.pageCanvas == null || canvas == null)
			{
				Logger.a(LogCat.IN_APP_PURCHASE, "ShopCatalog: necessary CanvasSwipeContent or page default/bundles/booster/info not found");
			}

			// Each catalog entry needs a matching card, so a Canvas value of Bundle needs
			// CanvasArticleBundle; a mismatch is logged, not filtered out.
			foreach (XmlShopArticle current2 in this.Catalog.Articles)
			{
				string cardId = "CanvasArticle" + current2.Canvas;
				if (list.Find((Canvas x) =>
				              {
					return x.Id.Equals(cardId);
				}
				) == null)
				{
					Logger.a(LogCat.IN_APP_PURCHASE, "ShopCatalog: necessary article canvas " + current2.Canvas + " not defined in MXML");
				}
			}
			this.pages = new List<ArticleList>();
			int articlesPerPage = this.Catalog.ShopPage.ArticlesPerPage;

			// Products are considered only when the shop has them. A null product reference is
			// logged and skipped, and a durable product for which Inventory.a returns true is left
			// out.
			if(State.ar<StateGameShop>().HasProducts ())
			{
				foreach (XmlShopArticle current3 in this.Catalog.ProductList)
				{
					if (current3.Product == null)
					{
						Logger.A(LogCat.IN_APP_PURCHASE, "Product for ProductReference " + current3.ProductId + " is null");
					}
					else
					{
						if (current3.Product.Type == XmlInAppArticle.InAppType.DURABLE && State.ar<IabManager>().Inventory.a(current3.Product.Id))
						{
							Logger.A(LogCat.IN_APP_PURCHASE, "removing product " + current3.Product.Id + " because we have already purchased it");
						}
						else
						{
							this.articles.Add(current3);
						}
					}
				}
			}

			foreach (XmlShopArticle current4 in this.Catalog.ItemList)
			{
				if (current4.Item == null)
				{
					Logger.A(LogCat.IN_APP_PURCHASE, "Item for ItemReference " + current4.ItemId + " is null");
				}
				else
				{
					// A bundle is dropped when it is owned itself or when IsBundleFullyOwned,
					// given the same ownership check, reports all its contents owned.
					if (current4.Item.IsBundle())
					{
						Func<XmlInAppItem, bool> func = this.isOwned;
						Func<XmlInAppItem, bool> owned = func;
						bool v = func(current4.Item);
						bool w = current4.Item.IsBundleFullyOwned(owned);
						if (v || w)
						{
							Logger.A(LogCat.IN_APP_PURCHASE, "removing item bundle " + current4.Item.Id + " because we have purchased it or all of it's content");
							continue;
						}
					}
					else
					{
						bool belongsToBooster = State.ar<EconomyManager>().IsWeathermanArticle ((XmlInAppArticle)current4.Item);
						// Owned durables are dropped unless they are weatherman articles, which
						// are left for RemoveEndedTrackArticles.
						if (!belongsToBooster && current4.Item.Type == XmlInAppArticle.InAppType.DURABLE && State.ar<IabManager>().Inventory.A().Get(current4.Item.Id) > 0)
						{
							Logger.A(LogCat.IN_APP_PURCHASE, "removing item " + current4.Item.Id + " because we have already purchased it");
							continue;
						}
						bool isVoucher = this.isOwned (current4.Item);
						int coins = this.coinPriceOf.Invoke (current4.Item);
						// A consumable with a coin price of 0 is dropped unless the inventory
						// already holds some of it.
						if (current4.Item.Type == XmlInAppArticle.InAppType.CONSUMABLE && coins == 0 && !isVoucher)
						{
							Logger.A(LogCat.IN_APP_PURCHASE, "removing item " + current4.Item.Id + " because it's an un-owned demo consumable");
							continue;
						}
						bool isPack = State.ar<EconomyManager>().IsOutfitPackArticle ((XmlInAppArticle)current4.Item);
						int inventoryCount = State.ar<IabManager>().Inventory.A().Get(current4.Item.Id);
						
						// An outfit pack not yet held is dropped when fewer avatar items remain
						// than it contains. Items with an avatar parameter are counted after
						// removing those for which Inventory.B returns true, and that count is
						// compared with the value Logger.A gives for the pack's items parameter,
						// so 2 remaining against 3 removes it.
						if(isPack && inventoryCount == 0)
						{
							List<XmlInAppItem> packsItems = BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetItems().FindAll((current) => current.HasParameter("avatar"));
							packsItems.RemoveAll(current => State.ar<IabManager>().Inventory.B(current.Id));
							
							int unlockedItemsCount = packsItems.Count;
							int unlockedItemsCountInPack = Logger.A(current4.Item.Parameters[ ItemsParameter ], 0, 10);

							if(unlockedItemsCount < unlockedItemsCountInPack)
							{
								Logger.A(LogCat.IN_APP_PURCHASE, "removing item " + current4.Item.Id + " because the player has less unlocked items left than is in pack");
								continue;
							}
						}

					}
					
					this.articles.Add(current4);
				}
			}

			// Articles whose sale definition links item visibility are hidden unless a sale is
			// active for them right now; ids are matched case-sensitively here.
			List<XmlInAppArticle> selectedInApps = BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetArticles().FindAll(current => current.SaleDefinition.LinkItemVisibility);
			selectedInApps.RemoveAll (current => State.ar<EconomyManager>().GetActiveSale(current) != null);
			this.articles.RemoveAll ((current) => selectedInApps.Find (x => x.Id.Equals(current.Id)) != null);

			// These run after the main filtering, so they see only the articles that survived it.
			this.RemoveOwnedStarterPack();
			this.RemoveEndedTrackArticles();
			
			int articleCount = this.articles.Count;
			// Rounded up so a partial page still gets its own page: 7 articles at 3 per page gives
			// 3 pages of 3, 3 and 1.
			int pageCount    = Mathf.CeilToInt((float)articleCount / (float)articlesPerPage);
			// With no articles, the info canvas gets a category-specific message, or the generic
			// one when that key yields nothing, and becomes a single empty page, so PageCount is
			// 1.
			if (articleCount == 0)
			{
				Text controlById = canvas.GetControlById<Text>("TextInfo");
				string lang      = Localizer.Get ("StateGameShop.TextInfo." + this.Catalog.Category, string.Empty);
				if(string.IsNullOrEmpty(lang))
				{
					lang = Localizer.C ("StateGameShop.TextInfo");
				}

				controlById.A(lang);
				this.pageCanvas      = canvas;
				ArticleList cell1 = new ArticleList(this.state, this.pageCanvas, 0, new List<XmlShopArticle>());
				this.swipeContent.AddChild(cell1.GetCanvas());
				this.pages.Add(cell1);
			}

			for (int i = 0; i < pageCount; i++)
			{
				// Each iteration takes from the front of the shrinking list, so Math.Min only
				// shortens the last page.
				int num6                       = Math.Min(articlesPerPage, this.articles.Count);
				List<XmlShopArticle> range   = this.articles.GetRange(0, num6);
				ArticleList sc          = new ArticleList(this.state, this.pageCanvas, i, range);
				this.articles.RemoveRange(0, num6);
				this.swipeContent.AddChild(sc.GetCanvas());
				this.pages.Add(sc);
			}
			// The pages are already attached to the swipe content here, so the catalog starts out
			// shown.
			this.shown = true;
		}

	}
}
