using Magic.Gui.Unity.Controls;

/// <summary>
/// Race paused state for mobile devices.
/// </summary>
public class StateGameMobileRacePaused : StateGameRacePaused
{
	#region fields

	/// <summary>
	/// Button widget corresponding to the button on mobile's pause state.
	/// </summary>
	public Button ButtonShop = null;

	#endregion

	#region methods

	/// <inheritdoc />
	public override void InitializeShopButton()
	{
		base.InitializeShopButton();

		// The handler is always assigned, but the button is shown only when the edition has in-app
		// billing.
		ButtonShop.OnClicked = OnButtonShopClicked;

		// At this point we can determine whether IAPs are enabled or not.
		ButtonShop.IsActive = ((XmlGameEdition)State.GetManager<GameArgumentsBase>().Edition).InAppBilling;
		// Registers this state with the economy manager.
		State.GetManager<EconomyManager>().RegisterState(this);
	}

	/// <summary>
	/// Shows shop state.
	/// </summary>
	/// <param name="button">The pressed button.</param>
	private void OnButtonShopClicked(Button button)
	{
		GotoState(State.GetManager<StateGameShop>());
	}
 
	#endregion
}
