/*
 * Shop panel for a real-money product, pairing the configured product with the store entry found
 * for it. ShowArticle fills the panel only when that entry exists. It hides the coin price
 * controls and puts the entry's description on the buy button. Both buy and confirm call
 * BuyProduct with the product id.
 */
using System;
using Magic.Gui.Unity.Controls;

namespace App.Experience
{
	public class ProductArticleState : ArticlePanelBase
	{
		private IabManager.ProductEntry product;

		public ProductArticleState(State p0, Canvas p1, XmlInAppProduct p2, IabManager.ProductEntry p3) : base(p0, p1, p2)
		{
			this.ArticleId = p2.Id;
			product = p3;
		}

		public XmlInAppProduct IsOwned()
		{
			return Article as XmlInAppProduct;
		}

		protected override ArticleText CreateTextProvider()
		{
			return new ProductArticleText(Article, product);
		}

		public override void ShowArticle()
		{
			if (product != null)
			{
				base.ShowArticle();
				IabManager iabManager = State.ar<IabManager>();
				bool flag = iabManager.Inventory.HasPurchase(product.ProductId);
				CreditsCanvas.Visible = false;
				BuyItemButton.Visible = false;
				BuyButton.Text = product.Description;
				// Shown for consumables or products not yet purchased; a purchased non-consumable
				// hides both buy and confirm.
				BuyButton.Visible = (product.IsConsumable() || !flag);
				BuyButton.Click = new Action<Button>(this.OnBuyClicked);
				ConfirmButton.Visible = BuyButton.Visible;
				ConfirmButton.Tap = new Action<Button>(this.OnConfirmClicked);
				// The default icon is ShopItems/<product id>.png, replaced by the product's
				// ShopImage when set, and always loaded under Gui/Textures/.
				string text = "ShopItems/" + product.ProductId + ".png";
				if (IsOwned() != null && !string.IsNullOrEmpty(IsOwned().ShopImage))
				{
					text = IsOwned().ShopImage;
				}
				Icon.A(AssetBundleManager.LoadAssetWithDependencies(OwnerState, "Gui/Textures/" + text, true) as UnityEngine.Texture2D);
				Icon.Invalidate();
			}
		}

		private void OnBuyClicked(Button button)
		{
			OwnerState.aK<StateIab>().BuyProduct(product.ProductId);
		}

		private void OnConfirmClicked(Button button)
		{
			OwnerState.aK<StateIab>().BuyProduct(product.ProductId);
		}
	}
}
