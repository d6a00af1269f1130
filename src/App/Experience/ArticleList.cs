/*
 * Builds one page of shop articles from a canvas and a list of configured articles. A content
 * canvas is obtained from the passed canvas and numbered by page. For each article, a matching
 * article template is looked up inside it, and a numbered canvas is made from that template. The
 * canvas is wrapped in a panel object chosen by whether the article carries a product or an item,
 * and by its canvas kind. Panels are kept in build order: Update and RefreshArticles forward to
 * each one, and FindArticle and GetFirstArticle search them.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;

namespace App.Experience
{
	public class ArticleList
	{
		private List<ArticlePanelBase> articles;

		private Canvas contentCanvas;

		private State ownerState;

		private List<Canvas> articleCanvases;

		public ArticleList(State p0, Canvas p1, int p2, List<XmlShopArticle> p3)
		{
			ownerState = p0;
			articles = new List<ArticlePanelBase>();
			contentCanvas = p1.b(true) as Canvas;
			contentCanvas.Visible = true;
			// The id becomes CanvasContent plus the page index, e.g. CanvasContent3 for p2 = 3.
			contentCanvas.a("CanvasContent" + p2);
			// Templates are collected once before the loop. Each article's canvas is matched by
			// exact id, CanvasArticle plus its Canvas value, e.g. CanvasArticleBOOSTER.
			List<Canvas> templates = contentCanvas.FindAll<Canvas>("CanvasArticle");
			int num = 0;
			articleCanvases = new List<Canvas>();
			foreach (XmlShopArticle current in p3)
			{
				string canvasName = "CanvasArticle" + current.Canvas;
				Canvas template = templates.Find(canvas => canvas.Id.Equals(canvasName));
				if (template == null)
				{
					global::Client.Logger.a(LogCat.IN_APP_PURCHASE, "Can't find mandatory canvas " + canvasName, null);
					// A missing template skips the article before num is incremented, so numbering
					// stays contiguous over the canvases actually placed.
					continue;
				}
				Canvas articleCanvas = template.b(true) as Canvas;
				articleCanvas.Visible = true;
				// The running index is appended, e.g. the second placed article using
				// CanvasArticleBOOSTER gets id CanvasArticleBOOSTER1.
				articleCanvas.a(articleCanvas.Id + num);
				contentCanvas.AddChild(articleCanvas);
				articleCanvases.Add(articleCanvas);
				// Product wins over Item. An article with neither still gets a canvas, counted in
				// num and articleCanvases, but no panel, so the two lists can differ in length.
				if (current.Product != null)
				{
					// FindProduct may give null; ProductArticleState.ShowArticle then leaves the
					// panel unfilled.
					IabManager.ProductEntry product = State.ar<StateGameShop>().FindProduct(current.Product.Id);
					ProductArticleState productState = new ProductArticleState(ownerState, articleCanvas, current.Product, product);
					productState.ShowArticle();
					articles.Add(productState);
				}
				else if (current.Item != null)
				{
					XmlInAppItem item = current.Item;
					ShopItemState itemState;
					switch (current.Canvas)
					{
					case XmlArticleCanvas.BOOSTER:
						itemState = new ConsumableItemPanel(ownerState, articleCanvas, item);
						break;
					case XmlArticleCanvas.WEATHERMAN:
						itemState = new global::GameShop.WeathermanCountdownState(ownerState, articleCanvas, item);
						break;
					case XmlArticleCanvas.OUTFITPACK:
						itemState = new OutfitPackState(ownerState, articleCanvas, item);
						break;
					default:
						itemState = new ShopItemState(ownerState, articleCanvas, current.Item);
						break;
					}
					itemState.ShowArticle();
					articles.Add(itemState);
				}
				num++;
			}
		}

		public List<ArticlePanelBase> GetArticles()
		{
			return articles;
		}

		public Canvas GetCanvas()
		{
			return contentCanvas;
		}

		public ArticlePanelBase GetFirstArticle()
		{
			// Null when the page holds no panels.
			return articles.Count > 0 ? articles[0] : null;
		}

		public ArticlePanelBase FindArticle(string articleId)
		{
			// Returns the first panel whose ArticleId equals the id, or null when none matches.
			return articles.Find(article => article.ArticleId.Equals(articleId));
		}

		public void SetScale(int page)
		{
			// The page sits one page width times its index along; each article canvas (placed within
			// the page) is offset by its own width times its index.
			float width = contentCanvas.LocalRect.width * page;
			// Example: page 2 with a 320-wide content canvas passes 640; article canvases 100 wide
			// get 0, 100, 200 in order.
			contentCanvas.C(width);
			for (int i = 0; i < articleCanvases.Count; i++)
			{
				Canvas canvas = articleCanvases[i];
				canvas.C(canvas.LocalRect.width * i);
			}
		}

		public void Update()
		{
			for (int i = 0; i < articles.Count; i++)
			{
				articles[i].Update();
			}
		}

		public void RefreshArticles()
		{
			for (int i = 0; i < articles.Count; i++)
			{
				articles[i].RefreshArticleState();
			}
		}
	}
}
