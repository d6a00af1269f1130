using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Modal yes/no message that offers a one-time coin bonus (GiftId, e.g. "bfc" for the Facebook
/// connect): it shows Message and the bonus coins; the parent reads Confirmed once it closes.
/// </summary>
public class StateGameBonusMessage : State
{
	public Button ButtonOk, ButtonCancel;

	public Text Text;

	public Label LabelCoins;

	/// <summary>The bonus item whose coins are offered.</summary>
	public string GiftId;

	public string Message;

	public bool Confirmed { get; private set; }

	public override void OnEnter()
	{
		base.OnEnter();
		IsModal = true;
		Confirmed = false;
		GuiReader.LoadState(this, "StateGameBonusMessage", null);
		Text.Set(Message);
		if (LabelCoins != null)
		{
			EconomyManager economy = State.Get<EconomyManager>();
			LabelCoins.Set(economy.GetItemPrice(economy.GetBonusCoinsForItem(GiftId), true));
		}
		ButtonOk.OnAction = OnButton;
		ButtonCancel.OnAction = OnButton;
	}

	private void OnButton(Button button)
	{
		Confirmed = button == ButtonOk;
		SwitchOut();
	}
}
