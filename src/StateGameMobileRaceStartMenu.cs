using Magic.Gui.Unity.Controls;

/// <summary>
/// Mobile's race start menu state.
/// </summary>
public class StateGameMobileRaceStartMenu : StateGameRaceStartMenu
{
	#region fields

	/// <summary>
	/// Shop button reference.
	/// </summary>
	public Button ButtonShop = null;

	#endregion
	
	#region methods

	/// <inheritdoc />
	protected override bool BuildMenu()
	{
		if (!base.BuildMenu())
		{
			return false;
		}

		// At this point we can determine whether IAPs are enabled or not.
		ButtonShop.IsActive = ((XmlGameEdition)State.GetManager<GameArgumentsBase>().Edition).InAppBilling;
		// Shop visibility is set only after the base menu builds; if the build fails, the method
		// returns before this point.
		ButtonShop.OnClicked = OnButton1Clicked;
		State.GetManager<EconomyManager>().RegisterState(this);

		return true;
	}

	/// <summary>
	/// Shows shop state.
	/// </summary>
	/// <param name="button">The pressed button.</param>
	private void OnButton1Clicked(Button button)
	{
		GotoState(State.GetManager<StateGameShop>());
	}

	#endregion
}
