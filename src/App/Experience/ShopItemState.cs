/*
 * Shop panel for an item priced in coins. ShowArticle wires both buy controls to TryBuy, shows
 * price and buy controls only for a positive price, and sets the icon. OnDeactivated sets the icon
 * again. TryBuy passes the item to StateGameBuyVirtualItem unless base.IsOwned() is true or the
 * unlock article reports locked.
 */
using System;
using Magic.Gui.Unity.Controls;

namespace App.Experience
{
	public class ShopItemState : ArticlePanelBase
	{
		public ShopItemState(State p0, Canvas p1, XmlInAppItem p2) : base(p0, p1, p2)
		{
			// p2 must be non-null, since the id is read through IsOwned() right away.
			this.ArticleId = IsOwned().Id;
		}

		public XmlInAppItem IsOwned()
		{
			return Article as XmlInAppItem;
		}

		public XmlInAppItem GetArticle() { return IsOwned(); }

		public override void ShowArticle()
		{
			base.ShowArticle();
			// The buy button click and the confirm tap share a single handler.
			BuyItemButton.Click = ConfirmButton.Tap = new Action<Button>(this.OnBuyClicked);
			int num = this.Economy.GetItemPrice(this.ArticleId).ca;
			// A price of 0 or less hides the label and both buy controls.
			this.CoinValueLabel.Visible = (num > 0);
			this.BuyItemButton.Visible = (num > 0);
			this.ConfirmButton.Visible = this.BuyItemButton.Visible;
			this.CoinValueLabel.A(this.Economy.GetItemPrice(num, false));
			IsVisible();
		}

		public override void OnDeactivated()
		{
			base.OnDeactivated();
			IsVisible();
		}

		protected void IsVisible()
		{
			// A ShopTextureSwitcher assignment overrides the path-based icon; otherwise ShopImage,
			// if set, replaces ShopItems/<id>.png.
			if (ShopTextureSwitcher.TexAssignments.ContainsKey(ArticleId))
			{
				Icon.A(ShopTextureSwitcher.GetShopTexture(ArticleId));
				return;
			}
			string text = "ShopItems/" + ArticleId + ".png";
			if (!string.IsNullOrEmpty(IsOwned().ShopImage))
			{
				text = IsOwned().ShopImage;
			}
			Icon.A(AssetBundleManager.LoadAssetWithDependencies(OwnerState, "Gui/Textures/" + text, true) as UnityEngine.Texture2D);
		}

		protected virtual void TryBuy()
		{
			if (!base.IsOwned() && (UnlockArticle == null || !UnlockArticle.IsLocked()))
			{
				State.ar<StateGameBuyVirtualItem>().Item = IsOwned();
				OwnerState.aK<StateGameBuyVirtualItem>();
			}
		}

		private void OnBuyClicked(global::Magic.Gui.Unity.Controls.Button button)
		{
			TryBuy();
		}
	}
}
