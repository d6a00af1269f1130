/*
 * Extends the shop item panel for outfit packs with an item-count label and an open button, both
 * hidden at first. Each RefreshArticleState reads how many of this item the inventory holds and
 * decides what to show. Clicking open hands the item to StateGameOpenOutfitPack and moves there.
 */
using System;
using Magic.Gui.Unity.Controls;

namespace App.Experience
{
	public class OutfitPackState : ShopItemState
	{
		protected Button OpenButton;

		private int itemCount;

		protected Label CountLabel;

		public OutfitPackState(State p0, Canvas p1, XmlInAppItem p2) : base(p0, p1, p2)
		{
			OpenButton = RootCanvas.GetControlById<Button>("ButtonOpen");
			CountLabel = RootCanvas.GetControlById<Label>("LabelItemCount");
			OpenButton.Visible = false;
			CountLabel.Visible = false;
		}

		public override void RefreshArticleState()
		{
			base.RefreshArticleState();
			itemCount = State.ar<IabManager>().Inventory.GetItems().Get(ArticleId);
			// The label shows only for consumables; the button also needs a held count above zero.
			// For example, a consumable with count 0 shows the label with 0 and hides the button.
			bool flag = itemCount > 0;
			bool flag2 = Article.Type == XmlInAppArticle.InAppType.CONSUMABLE;
			if (CountLabel != null)
			{
				CountLabel.Visible = flag2;
				if (CountLabel.Visible)
				{
					string text = global::Client.Localizer.C("StateGameShop.LabelItemCount");
					text = text.Replace("%count%", string.Empty + itemCount);
					CountLabel.Text = text;
				}
			}
			if (OpenButton != null)
			{
				OpenButton.Visible = flag && flag2;
				// Assignment replaces the handler, so repeated refreshes leave exactly one.
				OpenButton.Click = new Action<global::Magic.Gui.Unity.Controls.Button>(this.OnOpenClicked);
			}
		}

		protected override ArticleText CreateTextProvider()
		{
			return new ItemCountArticleText(Article);
		}

		private void OnOpenClicked(Button button)
		{
			State.ar<StateGameOpenOutfitPack>().SetSelectedItem(IsOwned());
			OwnerState.aK<StateGameOpenOutfitPack>();
		}
	}
}
