using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Popup offering the sale bundles, shown after the sale suggestion when the sale prompt is due:
/// Ok opens the shop on its bundles page, Cancel closes it.
/// </summary>
public class StateGameSaleBundle : State
{
	public Button ButtonOk, ButtonCancel;

	public override void OnEnter()
	{
		base.OnEnter();
		IsModal = true;
		GuiReader.LoadState(this, "StateGameSaleBundle", null);
		ButtonOk.OnStateDone = OnButtonOk;
		ButtonCancel.OnStateDone = OnButtonCancel;
	}

	private void OnButtonOk(Button button)
	{
		State parent = Parent;
		Close();
		StateGameShop shop = State.Get<StateGameShop>();
		shop.SelectedCategory = XmlShopCategory.BUNDLES;
		if (parent != null)
		{
			parent.ShowModalState(shop);
		}
	}

	private void OnButtonCancel(Button button)
	{
		Close();
	}
}
