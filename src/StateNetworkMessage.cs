using System;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// A modal message about the connection (layout "StateNetworkMessage"): a text and up to three
/// buttons, OK, Cancel and Retry, each calling back the action the owner set. Every SetX(ok,
/// cancel, retry) form sets which of the buttons show (B: see there).
/// </summary>
public class StateNetworkMessage : State
{
	[OptionalField]
	public Label Text;

	[OptionalField]
	public Button ButtonOk;

	[OptionalField]
	public Button ButtonCancel;

	[OptionalField]
	public Button ButtonRetry;

	public Action OnButtonOkClick;

	public Action OnButtonCancelClick;

	public Action OnButtonRetryClick;

	private string text = string.Empty;

	private bool showOk = true;

	private bool showCancel = true;

	private bool showRetry;

	public override void Initialize()
	{
		base.Initialize();
		GuiReader.LoadState(this, "StateNetworkMessage", null);
		if (this.ButtonOk != null)
		{
			this.ButtonOk.OnAction = delegate(Button button) { StateNetworkMessage.Call(this.OnButtonOkClick); };
		}
		if (this.ButtonCancel != null)
		{
			this.ButtonCancel.OnAction = delegate(Button button) { StateNetworkMessage.Call(this.OnButtonCancelClick); };
		}
		if (this.ButtonRetry != null)
		{
			this.ButtonRetry.OnAction = delegate(Button button) { StateNetworkMessage.Call(this.OnButtonRetryClick); };
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();
		SetModal(true);
		this.Refresh();
	}

	public void SetText(string message)
	{
		this.text = message ?? string.Empty;
		this.Refresh();
	}

	public void J(string message)
	{
		this.SetText(message);
	}

	/// <summary>Which buttons show.</summary>
	public void SetButtonStates(bool ok, bool cancel, bool retry)
	{
		this.showOk = ok;
		this.showCancel = cancel;
		this.showRetry = retry;
		this.Refresh();
	}

	public void SetButtonActivity(bool okActivated, bool cancelActivated, bool refreshed) { this.SetButtonStates(okActivated, cancelActivated, false); }

	public void SetButtonActivityWithRetry(bool okActivated, bool cancelActivated, bool refreshed) { this.SetButtonStates(okActivated, cancelActivated, true); }

	public void SetParam(bool ok, bool cancel, bool retry) { this.SetButtonStates(ok, cancel, retry); }

	public void A(bool ok, bool cancel, bool retry) { this.SetButtonStates(ok, cancel, retry); }

	public void a(bool ok, bool cancel, bool retry) { this.SetButtonStates(ok, cancel, retry); }

	/// <summary>
	/// The form its one caller gives a finished message (StateApplyInventoryModification, whose OK
	/// closes it and lets the states waiting on it go on): OK shows unless still busy.
	/// </summary>
	public void B(bool busy, bool cancel, bool retry) { this.SetButtonStates(!busy, cancel, retry); }

	private void Refresh()
	{
		if (this.Text != null)
		{
			this.Text.SetText(this.text);
		}
		if (this.ButtonOk != null)
		{
			this.ButtonOk.Visible = this.showOk;
		}
		if (this.ButtonCancel != null)
		{
			this.ButtonCancel.Visible = this.showCancel;
		}
		if (this.ButtonRetry != null)
		{
			this.ButtonRetry.Visible = this.showRetry;
		}
	}

	private static void Call(Action action)
	{
		if (action != null)
		{
			action();
		}
	}
}
