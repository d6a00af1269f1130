using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;

/// <summary>
/// Displays an 'in transit' indicator and provides
/// connection management (network state management).
/// </summary>
public class StateNetworkTransfer : State
{
	[OptionalField(new MagicPlatform[] { })]
	public Magic.Gui.Unity.Controls.Image ImageSpinner;
	[OptionalField(new MagicPlatform[] { })]
	public Magic.Gui.Unity.Controls.Image ImageWarning;
	public Magic.Gui.Unity.Controls.Text Text;
	public Magic.Gui.Unity.Controls.Canvas CanvasOk;
	public Magic.Gui.Unity.Controls.Canvas CanvasCancel;
	public Magic.Gui.Unity.Controls.Canvas CanvasCancelRetry;
	public string CustomSendingText;
	global::i.CommandBatch initialBatchRequest;
	System.Action continueAction;
	Magic.Gui.Unity.Controls.Canvas currentCanvas;
	System.Action actionRegisterSuccess;
	int commandCount;
	global::i.LoadingSpinner loadingIndicator;
	bool hadConnectionError;
	bool hadError;
	global::i.CommandBatch batchRequestBackup;
	J.ProtocolClient protocol;
	bool isNewClientCommand = true;
	bool cancelPressed;
	global::i.CommandBatch queuedBatch;
	System.Action queuedLogin;
	public bool SilentError;
	
	/// <summary>
	/// Gets whether this instance had an error.
	/// </summary>
	/// <value><c>true</c> if this instance had error; otherwise, <c>false</c>.</value>
	public bool HadError {
		get { return hadError; }
		private set { hadError = value; }
	}
	
	/// <summary>
	/// Gets a value indicating whether this instance had connection error.
	/// </summary>
	/// <value><c>true</c> if this instance has connection error; otherwise, <c>false</c>.</value>
	public bool HadConnectionError {
		get { return hadConnectionError; }
		private set { hadConnectionError = value; }
	}

	/// <summary>
	/// Gets a value indicating whether this user has pressed <see cref="CancelPressed"/>.
	/// </summary>
	/// <value><c>true</c> if pressed; otherwise, <c>false</c>.</value>
	public bool CancelPressed {
		get { return cancelPressed; }
		private set { cancelPressed = value; }
	}

	/// <summary>
	/// Gets the batch request.
	/// </summary>
	/// <value>The batch request.</value>
	public global::i.CommandBatch BatchRequest{
		get{return initialBatchRequest;}
		private set{initialBatchRequest = value;}
	}

	/// <summary>
	/// Gets the protocol.
	/// </summary>
	/// <value>The protocol.</value>
	public J.ProtocolClient Protocol {
		get{return protocol;}
		private set{protocol = value;}
	}
	
	public override void Awake ()
	{
		base.Awake();
		BatchRequest = new global::i.CommandBatch();
		batchRequestBackup=null;
	}

	public override void OnStateResult (ControlNode formerState)
	{
		base.OnStateResult (formerState);
		if(formerState is StateCheckVersion)
		{
			b();
		}
	}


	public override void OnExit ()
	{
		StopNetwork ();
		State.ar<MenuBarManager>().UnregisterState(this);
		base.OnExit ();
		actionRegisterSuccess = null;
		queuedBatch = null;
		commandCount = 0;
		isNewClientCommand = true;
		SilentError = false;
		CustomSendingText = string.Empty;
	}
	
	public override void OnEnter ()
	{
		base.OnEnter ();
		loadingIndicator = new global::i.LoadingSpinner (null);
		d (true);
		IsModal = false;
		CancelPressed = false;
		continueAction = CancelConnect;
		E (true);
		Timer.A(new System.Action(ShowLoadingIndicator), 1d);
		if (queuedLogin != null) {
			System.Action login = queuedLogin;
			queuedLogin = null;
			login();
		}
		Redraw ();
	}

	/// <summary>
	/// Executed with connection errors
	/// </summary>
	/// <param name="o">O.</param>
	/// <param name="p">P.</param>
	public override void A (object o, ref bool p)
	{
		base.A (o, ref p);
		if(SilentError)
		{
			// In silent mode every connection or server failure closes the screen at once with
			// both error flags set, without showing a message or buttons.
			if(o is global::i.ConnectFailedMessage || o is global::i.ConnectionClosedMessage || o is global::i.ConnectionError || o is global::i.ServerErrorMessage) 
			{
				// A server error arrives over a live connection, so only transport failures drop
				// the protocol here.
				if(!(o is global::i.ServerErrorMessage))
					AbortCurrentCommunication ();
				
				HadError = true;
				HadConnectionError = true;
				Cancel();
				d(false);
				return;
			}
		}
		
		//Don't overwrite specifics
		if(BatchRequest.a() == 0 && o is global::i.LoginSucceededMessage)
		{
			if(batchRequestBackup!=null && batchRequestBackup.a() > 0)
			{
				global::Client.Logger.B(LogCat.NETWORK, "StateNetworkTransfer: relogin successfull", null);
				BatchRequest = batchRequestBackup;
				batchRequestBackup = null;
				actionRegisterSuccess = null;
				commandCount=0;
				Redraw ();
			}
			else
			{
				Cancel();
			}
		}
		else if(o is global::i.ConnectFailedMessage)
		{
			HadError = true;
			HadConnectionError = true;
			ShowLoadingIndicator ();
			Text.A(global::Client.Localizer.C(Text.TextKey+".ConnectFailed"));
			SwitchCanvas(CanvasOk);
		}
		else if(o is global::i.ConnectionClosedMessage)
		{
			HadError = true;
			HadConnectionError = true;
			ShowLoadingIndicator ();
			Text.A(global::Client.Localizer.C(Text.TextKey+".ConnectionClosed"));
			SwitchCanvas(CanvasOk);
		}
		else if(o is global::i.ConnectionError)
		{
			HadError = true;
			HadConnectionError = true;
			ShowLoadingIndicator ();
			Text.A(global::Client.Localizer.C(Text.TextKey+".ConnectionError"));
			// Retry is offered only when the protocol reports it can resume; otherwise the player
			// can only acknowledge the error.
			if(Protocol.F())
				SwitchCanvas(CanvasCancelRetry);
			else
				SwitchCanvas(CanvasOk);
		}
		else if(o is global::i.ServerErrorMessage)
		{
			global::i.ServerErrorMessage error = o as global::i.ServerErrorMessage;
			HadError = true;
			HadConnectionError = true;
			ShowLoadingIndicator ();
			Text.A(error.BCi);
			SwitchCanvas(CanvasOk);
			// An invalid version reroutes the OK button from closing the screen to the version
			// update flow.
			if(error.BCI == global::i.INetworkRequest.ErrorCodes.ERROR_INVALIDVERSION)
				continueAction = OnInvalidVersion;
		}

		if(HadError)
			d(false);
	}

	public override void CanClose (ref bool o)
	{
		o = true;
		// Closing the screen acts like the cancel button, but only while a visible, enabled cancel
		// button is on the current canvas.
		Magic.Gui.Unity.Controls.Button button = currentCanvas.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonCancel");
		if(button != null && button.IsEnabled && button.Visible)
		{
			continueAction();
		}
	}
	
	/// <summary>
	/// Processes a command.
	/// </summary>
	/// <param name="o">O.</param>
	public override void A (object o)
	{
		global::i.INetworkRequest p = (global::i.INetworkRequest)o;
		for(int i=0;i<BatchRequest.a();++i)
		{
			// Matching is by reference, so a response counts only for the exact request object
			// that was queued.
			if((object)BatchRequest.A(i)==(object)p)
			{
				commandCount++;
				if(p.e())
				{
					// A failed command shows its error text localized when a translation exists,
					// otherwise the raw text; the failure is logged either way.
					if(!p.a())
					{
						HadError = true;
						ShowLoadingIndicator ();
						string text = global::Client.Localizer.Get(p.b(), string.Empty);
						if (string.IsNullOrEmpty(text))
							text = p.b();
						Text.A(text);
						SwitchCanvas(CanvasOk);
					}
					global::Client.Logger.a(LogCat.NETWORK, string.Concat(new object[]{p.C(),": (", p.B(), ") ", p.b()}), null);
				}
				else if (p is Data.Models.AchievementCommand && State.aR<AdManagerIga>())
				{
					State.ar<AdManagerIga>().aL();
				}
				
				break;
			}
		}

		// The screen closes only once every queued command has answered without error; a zero
		// count never closes it because the batch must hold at least one command.
		if(!HadError && BatchRequest.a() > 0 && BatchRequest.a() == commandCount)
		{
			HandleProfileUpdateWithConfig();
			if(queuedBatch != null)
			{
				// Commands added while the batch ran go out now; the screen closes once they have answered.
				global::i.CommandBatch queued = queuedBatch;
				queuedBatch = null;
				for(int i=0;i<queued.a();++i)
					BatchRequest.A(queued.A(i));
				Protocol.A(queued);
			}
			else
				Cancel ();
		}
		
		base.A (o);
	}

	/// <summary>
	/// Copies the protocol's AGB flag into the player of the current profile.
	/// </summary>
	void HandleProfileUpdateWithConfig()
	{
		// The protocol is read from the registered instance of this state, which need not be this
		// object.
		J.ProtocolClient protocol = State.ar<StateNetworkTransfer>().Protocol;
		if(protocol != null)
		{
			State.ar<ProfileManager>().CurrentProfile.Player.ShowAgb = protocol.BCk;
		}
	}
	
	public override void UpdateOrdered ()
	{
		base.UpdateOrdered ();
		if(loadingIndicator!=null)
		{
			loadingIndicator.Update();
		}
	}
	
	/// <summary>
	/// Adds a command to the current queue.
	/// </summary>
	/// <param name="command">Command.</param>
	public void AddCommand(global::i.INetworkRequest command)
	{
		// Adding while the screen is active is logged; the command is queued behind the running
		// batch and sent once that batch has answered.
		if (au())
		{
			global::Client.Logger.A("StateNetworkTransfer.AddCommand: don't add commands, if the state is active!");
			command.BBl = this;
			queuedBatch = queuedBatch ?? new global::i.CommandBatch();
			queuedBatch.A(command);
			return;
		}
		AddCommandInternal(command);
	}

	public void Login (string o, string p)
	{
		AddCommandWithLogin(o, p,false);
	}
	
	/// <summary>
	/// Replaces any pending commands with a register command; the setup information is requested
	/// before the batch is sent.
	/// </summary>
	/// <param name="o">Register request.</param>
	public void AddRegisterCommand (Data.Models.RegisterRequest o)
	{
		if (au())
			global::Client.Logger.A("StateNetworkTransfer.AddCommandRegister: don't add commands, if the state is active!");
		// Any earlier batch is dropped, because registration must run on its own batch.
		if (BatchRequest.a() > 0) {
			if (!isNewClientCommand) {
				global::Client.Logger.Error ("StateNetworkTransfer.SetActionRegister: pending client commands detected -> clearing", null);
			}
			BatchRequest = new global::i.CommandBatch();
			batchRequestBackup = null;
		}
		// On the next send, the setup information request runs first and the register command
		// follows.
		actionRegisterSuccess = OnGetSetupInfo;
		BatchRequest.A (new Data.Models.RegisterCommand(State.ar<StateNetworkTransfer>(), o));
		isNewClientCommand = false;
	}

	public void AddEditionCommand()
	{
		GameArgumentsBase gameArgumentsBase = State.ar<GameArgumentsBase>();
		string editionID = gameArgumentsBase.Edition.Id;
		actionRegisterSuccess = OnGetSetupInfo;
		AddCommand(new Data.Models.EditionCommand(this, editionID));
	}

	/// <summary>
	/// Adds the commands across a given list of commands.
	/// </summary>
	/// <param name="o">Commands.</param>
	public void AddCommands(List<global::i.INetworkRequest> o)
	{
		foreach(global::i.INetworkRequest command in o)
		{
			AddCommand(command);
		}
	}

	public void AddOfflineCommand(global::i.INetworkRequest o )
	{	
		if (au())
			global::Client.Logger.A("StateNetworkTransfer.AddOfflineCommand: don't add commands, if the state is active!");
		actionRegisterSuccess = OnGetSetupInfo;
		AddCommandInternal(o);
	}

	public A FindCommand<A>() where A : global::i.INetworkRequest
	{
		for(int i=0;i<BatchRequest.a();++i)
		{
			if(BatchRequest.A(i) is A)
			{
				return BatchRequest.A(i) as A;
			}
		}
		return null;
	}

	public System.Collections.Generic.List<A> ListCommands<A>() where A : global::i.INetworkRequest
	{
		System.Collections.Generic.List<A> list = new System.Collections.Generic.List<A>();
		for(int i=0;i<BatchRequest.a();++i)
		{
			if(BatchRequest.A(i) is A)
			{
				list.Add(BatchRequest.A(i) as A);
			}
		}
		return list;
	}

	/// <summary>
	/// Queue is empty if all outstanding actions are completed.
	/// </summary>
	/// <returns><c>true</c> if this instance is empty; otherwise, <c>false</c>.</returns>
	public bool IsBatchEmpty()
	{
		return BatchRequest.a() == 0;
	}

	/// <summary>
	/// Whether a register command is queued.
	/// </summary>
	/// <returns><c>true</c> if a register command is queued; otherwise, <c>false</c>.</returns>
	public bool HasRegisterCommand()
	{
		Data.Models.RegisterCommand cmdRegister = FindCommand<Data.Models.RegisterCommand>();
		if (cmdRegister == null)
			return false;
		return true;
	}

	private void SendLogin (string o, string p)
	{
		AbortCurrentCommunication ();  // abort any previous connections

		GameArgumentsBase gameArgumentsBase = State.ar<GameArgumentsBase>();
		Protocol = new J.ProtocolClient(new global::i.ProtocolListener(this), gameArgumentsBase.b(0), 0, gameArgumentsBase.Edition.FacebookGame);
		Magic.Game.Common.User.XmlUserConfig userConfig = State.ar<UserConfigManager>().Config;

		string facebookSocialID = null;
		// A Facebook session logs in by social ID and sends no password.
		if(gameArgumentsBase.Edition.FacebookGame && (State.ar<FbSession> ().UserInfo != null))
		{
			//If we have a facebook session and facebook user info update protocol accordingly
			facebookSocialID = State.ar<FbSession> ().UserInfo.aqU;
			p = null;
		}

		Protocol.BCO = facebookSocialID;
		Protocol.BCj = o;
		Protocol.BCK = p;
		Protocol.BCo = userConfig.Language;
		Protocol.BCn = gameArgumentsBase.Edition.Id;
		Protocol.BCq = gameArgumentsBase.VersionHash;
		Protocol.BCQ = string.Empty;
		Protocol.BCp = string.Empty;
		Protocol.BCP = 1;
		Protocol.A (true);
	}

	private void OnGetSetupInfo ()
	{
		AbortCurrentCommunication ();  // abort any previous connections

		GameArgumentsBase gameArgumentsBase = State.ar<GameArgumentsBase>();
		Protocol = new J.ProtocolClient(new global::i.ProtocolListener(this), gameArgumentsBase.b(0), 0, gameArgumentsBase.Edition.FacebookGame);
		Protocol.A (false);
	}
	
	private void AddCommandInternal (global::i.INetworkRequest o)
	{
		if (o != null) {
			o.BBl = this;
			// The first command after the screen closes starts a fresh batch, so leftovers from a
			// finished transfer are never sent again.
			if (isNewClientCommand) {
				BatchRequest = new global::i.CommandBatch ();
				batchRequestBackup = null;
				isNewClientCommand = false;
			}
			BatchRequest.A (o);
		}
	}

	private void AddCommandWithLogin (string nick, string pass, bool isLoginBackup)
	{
		if (isLoginBackup == false && au ()) {
			global::Client.Logger.A("29");
			// The login waits behind the running batch: it is sent when the transfer is entered next.
			queuedLogin = delegate() {
				AddCommandWithLogin(nick, pass, true);
			};
			return;
		}
		// Leftover commands are discarded before a login; the warning is logged only when they
		// were added by client code.
		if (BatchRequest.a() > 0) { //We might have outstanding actions from a previous level, these will be cleared - but post a warning (since these should have been completed)
			if (!isNewClientCommand) {
				isNewClientCommand = false;
				global::Client.Logger.Error ("StateNetworkTransfer.AddCommandLogin: pending client commands detected -> clearing", null);
			}
			BatchRequest = new global::i.CommandBatch();
			batchRequestBackup = null;
		}

		// The login is deferred until the screen redraws, so it is sent together with the batch.
		actionRegisterSuccess = delegate() {
			SendLogin(nick, pass);
		};
	}

	void Continue()
	{
		SwitchCanvas(CanvasCancel);
		if (Protocol != null) {			
			Text.A (string.IsNullOrEmpty (CustomSendingText) ? global::Client.Localizer.C (Text.TextKey ) : CustomSendingText);
			HadError = false;
			HadConnectionError = false;
			d(true);
			// Retry sends the pending batch again on the same protocol; an empty batch goes
			// through the full redraw path instead.
			if (BatchRequest.a () > 0) {
				Protocol.b ();
			} else {
				Redraw ();
			}
		}
	}

	void AbortCurrentCommunication()
	{
		if (Protocol != null) {			
			Protocol.a();
			Protocol = null;
		}
	}

	void Cancel ()
	{
		// A batch saved before a re-login is put back, so callers inspecting the result see the
		// original commands.
		if(batchRequestBackup != null)
		{
			BatchRequest = batchRequestBackup;
			batchRequestBackup = null;
		}

		StopNetwork();
		b ();
	}

	void CancelConnect ()
	{
		AbortCurrentCommunication ();
		HadError = true;
		CancelPressed = true;
		Cancel();
	}

	void OnInvalidVersion ()
	{
		AbortCurrentCommunication ();
		HadError = true;
		CancelPressed = true;
		State.ar<UpdateManager>().aK();
		aK<StateCheckVersion>().ShowTransferMessage(null);
	}

	/// <summary>
	/// Resets the error state, runs any deferred login or setup step, then sends the batch.
	/// </summary>
	void Redraw ()
	{
		HadError = false;
		HadConnectionError = false;
		d (true);
		
		// Beware of recursive calls, resulting in actionRegisterSuccess being called multiple times.
		// where as Cancel () should be called only once!
		if (actionRegisterSuccess == null && BatchRequest.a() == 0) {
			Cancel ();
			return;
		}

		// Pending commands without an active session need a relogin first
		if(actionRegisterSuccess == null && BatchRequest.a() > 0)
		{
			// Without a connected protocol, a non-default profile saves its batch and queues a
			// re-login with its stored credentials; the saved batch is restored when the login
			// succeeds.
			if(Protocol == null || !(Protocol.C ()))
			{
				Magic.Game.Common.Profile.XmlProfile profile = State.ar<ProfileManager>().CurrentProfile;
				if(!profile.IsDefaultProfile)
				{
					global::Client.Logger.B(LogCat.NETWORK, "StateNetworkTransfer: relogin necessary", null);
					batchRequestBackup = BatchRequest;
					BatchRequest = new global::i.CommandBatch ();
					GameArgumentsBase gameArgumentsBase = State.ar<GameArgumentsBase>();
					if(gameArgumentsBase.Edition.FacebookGame)
					{
						AddCommandWithLogin(profile.Player.Nickname, profile.Player.SocialId, true);
					}
					else
					{
						AddCommandWithLogin(profile.Player.Nickname, profile.Player.Password, true);
					}
				}
			}
		}
		// Execute pending action registration
		if (actionRegisterSuccess != null) {
			actionRegisterSuccess ();
				}
		// Responses are counted from zero for each send, so a retry does not count earlier
		// answers.
		commandCount = 0;
		if(BatchRequest.a() > 0)
		{
			if(Protocol!=null)
			{
				Protocol.A (BatchRequest);
			}
			else
			{
				// Commands queued without any login step or session cannot be sent, so the screen
				// closes.
				global::Client.Logger.a(LogCat.NETWORK, "StateNetworkTransfer: no protocol, might caused by: AddCommand without online profile", null);
				Cancel();
				return;
			}
		}
	}

	//Show/Hide loading status indicator (AND) Communication blocking screen
	void ShowLoadingIndicator ()
	{
		// The blocking layout is built only once, on the first call while the state is active;
		// later calls keep it modal. A later transfer shows it again with its sending text.
		IsModal = true;
		if(!au() || !IsHidden)
		{
			return;
		}
		
		State.ar<MenuBarManager>().RegisterState(this);
		
		if(RootControl != null)
		{
			Text.A(global::Client.Localizer.C(Text.TextKey));
		}
		else
		{
			base.A((global::Client.GuiLayout)Magic.Gui.Unity.Reader.GuiReader.A(this, "StateNetworkTransfer", null));
		}
		if(RootControl != null)
		{
			RootControl.PerformLayout();
		}

		if(ImageSpinner != null) {
			loadingIndicator.Image = ImageSpinner;
		}

		SwitchCanvas(CanvasCancel);
		if (!string.IsNullOrEmpty (CustomSendingText)) {
			Text.A(CustomSendingText);
		}
		// The indicator is shown after a one-second delay or on the first error, so quick
		// transfers never flash the dialog.
		E(false);
	}

	void SwitchCanvas(Magic.Gui.Unity.Controls.Canvas canvasToShow)
	{
		// The spinner runs only on the sending canvas; every error canvas stops it.
		if(canvasToShow == CanvasCancel)
		{
			loadingIndicator.Start();
		}
		else
		{
			loadingIndicator.a();
		}
		
		// Exactly one of the three canvases is visible at a time.
		CanvasOk.Visible = CanvasCancel.Visible = CanvasCancelRetry.Visible = false;
		canvasToShow.Visible = true;
		currentCanvas = canvasToShow;

		if (ImageWarning != null) {
			if (currentCanvas == CanvasCancel){
				ImageWarning.Visible = false;
			} else if (currentCanvas == CanvasCancelRetry) {
				ImageWarning.Visible = true;
			} else if (currentCanvas == CanvasOk) {
				ImageWarning.Visible = true;
			}
		}
		Magic.Gui.Unity.Controls.Button button = canvasToShow.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonOk");
		if(button != null)
		{
			// Handlers are reassigned on every switch, so OK and Cancel always call the current
			// continue action.
			button.OnAction = delegate(Magic.Gui.Unity.Controls.Button obj) {
				OnButtonOk(obj);
			};
		}
		
		button = canvasToShow.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonCancel");
		if(button != null)
		{
			button.OnAction = delegate(Magic.Gui.Unity.Controls.Button obj) {
				OnButtonCancel(obj);
			};
		}
		
		button = canvasToShow.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonRetry");
		if(button != null)
		{
			button.OnAction = delegate(Magic.Gui.Unity.Controls.Button obj) {
				Continue();
			};

		}
	}

	void OnButtonOk (Magic.Gui.Unity.Controls.Button obj)
	{
		continueAction ();
	}

	void OnButtonCancel (Magic.Gui.Unity.Controls.Button obj)
	{
		continueAction ();
	}
}
