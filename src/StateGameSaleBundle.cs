using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Popup offering the sale bundles, shown after the sale suggestion when the sale prompt is due and new sales run:
/// Ok opens the shop on its bundles page in the menu bar, Cancel closes it.
/// </summary>
public class StateGameSaleBundle : State
{
	public Button ButtonOk, ButtonCancel;

	public override void OnEnter()
	{
		base.OnEnter();
		// As the suggestion it follows: nothing new on sale, nothing to offer.
		if (State.Get<EconomyManager>().NewRunningSaleCount == 0)
		{
			Close();
			return;
		}
		IsModal = true;
		GuiReader.LoadState(this, "StateGameSaleBundle", null);
		ButtonOk.OnAction = OnButtonOk;
		ButtonCancel.OnAction = OnButtonCancel;
	}

	private void OnButtonOk(Button button)
	{
		Close();
		StateGameShop shop = State.Get<StateGameShop>();
		shop.SelectedCategory = XmlShopCategory.BUNDLES;
		// The menu bar opens it as its Shop button does (with the top bar and Back).
		ControlNode.A(new StateMenuBar.MenuBarRequest { TargetState = shop }, true);
	}

	private void OnButtonCancel(Button button)
	{
		Close();
	}
}
