/// <summary>
/// Shows a modal two-button prompt from the StateConfirm GUI layout and ends as soon as either
/// button is pressed, leaving Confirmed true only for the okay button. Confirmed is reset on each
/// entry, so a caller reads it after this state switches out. The menu bar registration made on
/// entry is undone on exit.
/// </summary>
public class StateConfirm : State
{
	[OptionalField(new MagicPlatform[] { })]
    public Magic.Gui.Unity.Controls.Image ImageBackground;
    public Magic.Gui.Unity.Controls.Button ButtonCancel;
    public Magic.Gui.Unity.Controls.Button ButtonOk;
    public Magic.Gui.Unity.Controls.Text Text;
	
	private bool mConfirmed = false;
	public bool Confirmed
	{
		get
		{
			return mConfirmed;
		}
		private set
		{
			mConfirmed = value;
		}
	}

	// #### Control

    public StateConfirm()
    {
    }
	
	public override void OnExit()
 	{
		GetManager<MenuBarManager>().UnregisterState(this);

		base.OnExit();
	}

    public override void OnEnter()
    {
		base.OnEnter();
		
		this.IsModal = true;
		this.Confirmed = false;
		
		this.StartNode(GuiReader.CreateInstance(this, "StateConfirm"));
		GetManager<MenuBarManager>().RegisterState(this);

		this.ButtonOk.OnAction = this.OnStateDone;
		this.ButtonCancel.OnAction = this.OnStateDone;
    }

	private void OnStateDone(Magic.Gui.Unity.Controls.Button button)
	{
		this.Confirmed = (button == this.ButtonOk);

		this.SwitchOut();
	}
}
