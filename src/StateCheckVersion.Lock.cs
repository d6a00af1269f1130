using Magic.Gui.Unity.Controls;

/// <summary>More of StateCheckVersion: the app lock during the check and the reset-client button.</summary>
public partial class StateCheckVersion
{
	/// <summary>The layout's button that restarts the client, when the layout has one.</summary>
	[OptionalField]
	public Button ButtonResetClient;

	/// <summary>
	/// Locks the app while the check runs: this state becomes modal, so no other state takes input
	/// or the back key. Unlocking (or closing the state) ends it.
	/// </summary>
	private void LockApp(bool disable)
	{
		SetModal(disable);
	}

	/// <summary>Shows the layout's reset-client button, which restarts the client when pressed.</summary>
	private void ShowResetClientButton()
	{
		if (ButtonResetClient != null)
		{
			ButtonResetClient.OnAction = delegate { MagicApplication.Restart(); };
			ButtonResetClient.Visible = true;
		}
	}
}
