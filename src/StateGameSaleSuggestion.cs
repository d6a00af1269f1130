using System;
using Client;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Popup over the menus that points at the sales that started since they were last suggested
/// (EconomyManager's new sales that run now, on server time). It closes at once when there is
/// none. Either answer marks them as suggested; Shop opens the shop.
/// </summary>
public class StateGameSaleSuggestion : State
{
	public Button ButtonShop, ButtonCancel;

	public Text Text;

	public override void OnEnter()
	{
		base.OnEnter();
		EconomyManager economy = State.Get<EconomyManager>();
		if (economy.NewRunningSaleCount == 0)
		{
			Close();
			return;
		}
		IsModal = true;
		GuiReader.LoadState(this, "StateGameSaleSuggestion", null);
		int discount = 0;
		foreach (XmlInAppSale sale in economy.mNewSales)
		{
			discount = Math.Max(discount, sale.Discount);
		}
		Text.Set(Localizer.Get("StateGameSaleSuggestion.Text").Replace("%discount%", discount.ToString()));
		ButtonShop.OnAction = OnButtonShop;
		ButtonCancel.OnAction = OnButtonCancel;
	}

	/// <summary>Closes the popup if it is shown.</summary>
	public void CloseIfActive()
	{
		if (IsActive())
		{
			Close();
		}
	}

	private void MarkSuggested()
	{
		DateTime now = State.Get<StateServerTimeManager>().CurrentServerTimeUtc;
		State.Get<EconomyManager>().mNewSales.RemoveAll(sale => sale.IsRunning(now));
	}

	private void OnButtonShop(Button button)
	{
		MarkSuggested();
		Close();
		ControlNode.A(new StateMenuBar.MenuBarRequest { TargetState = State.Get<StateGameShop>() }, true);
	}

	private void OnButtonCancel(Button button)
	{
		MarkSuggested();
		Close();
	}
}
