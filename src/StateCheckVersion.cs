/*
 * Checks whether the client version allows online play and records the outcome in CanPlayOnline
 * before switching out. UpdateCheckConnection polls the UpdateManager on entry and on every
 * ordered update until a result arrives, and clearing that field ends the polling. A delayed
 * callback and each failure path show the shared StateNetworkMessage through ShowTransferMessage,
 * and the retry action given there depends on the outcome.
 */
using System;
using UnityEngine;

public partial class StateCheckVersion : State
{
	/// <summary>
	/// Read by the caller after this state ends. It is true only after success, or when the update
	/// manager is disabled in settings.
	/// </summary>
	public bool CanPlayOnline = false;
	
	private StateNetworkMessage MessageState;
	
	private UpdateManager UpdateManager;
	
	private bool TriedToDownloadLatestVersion = false;

	// #### Control
	
    public StateCheckVersion()
    {
    }

	public override void OnStateResult(ControlNode node)
	{
		base.OnStateResult(node);

		// Any child result ends this state with CanPlayOnline as it stands.
		this.SwitchOut();
	}

	public override void OnExit()
 	{
		GetManager<MenuBarManager>().UnregisterState(this);

		this.ShowResetClientButton();
	
		base.OnExit();
	}

    public override void OnEnter()
    {
		base.OnEnter();
		
		// The message state comes from the manager, so one instance is shared with other states;
		// ShowTransferMessage reparents it.
		this.MessageState = GetManager<StateNetworkMessage>();

		this.TriedToDownloadLatestVersion = false;

        if(Client.Logger.GetSettings().GsEnableUpdateManager == false)
		{
			this.CanPlayOnline = true;
			this.SwitchOut();
			return;
		}

		this.LockApp(disable: true);
		this.CanPlayOnline = false;
		
		this.UpdateManager = GetManager<UpdateManager>();

		// If the check is still running when this delayed callback fires, a prompt without retry
		// is shown. The immediate call below may settle the check first.
		Timer.Delayed(this.OnUpdateCheckConnection, 0.5);
		
		this.UpdateCheckConnection();
    }
	
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		
		this.UpdateCheckConnection();
	}
	
	// #### Update

	public void ShowTransferMessage(System.Action onRetry = null)
	{
		this.ShowResetClientButton();

		if(this.HasBeenStarted() == false)
		{
			return;
		}

		// The message shown for another state (the first start's set-up) is taken over, so the prompt stays when that state ends.
		if(this.MessageState.HasBeenStarted() == false || this.MessageState.Parent != this)
		{
			this.AddState(this.MessageState);
		}

		// Okay and cancel both end the check offline. Retry runs the caller's action, and with
		// null no retry button is offered.
		this.MessageState.OnButtonCancelClick = this.MessageState.OnButtonOkClick = this.OnMessageStateCancel;
		this.MessageState.OnButtonRetryClick = onRetry;

		if(this.RootControl == null)
		{
			// The transfer GUI is built only when no root control exists yet.
			this.StartNode(GuiReader.CreateInstance(this, "StateNetworkTransfer"));
			
			Client.Logger.Assert(this.RootControl != null);
		}

		GetManager<MenuBarManager>().RegisterState(this);

		if(onRetry != null)
		{
			this.MessageState.SetButtonActivityWithRetry(okActivated: false, cancelActivated: true, refreshed: false);
		}
		else
		{
			this.MessageState.SetButtonActivity(okActivated: false, cancelActivated: true, refreshed: false);
		}

		if(this.RootControl != null)
		{
			this.RootControl.Update();
		}
		
		this.LockApp(disable: false);
		
	}

	private void OnMessageStateCancel()
	{
		CanPlayOnline = false;
		this.SwitchOut();
	}
	
	private void HandleSetOnlineModeResult(UpdateManager.SetOnlineModeResult result)
	{
		if(result == UpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED)
		{
			// Reached from the retry button of the prompt for this result. Only mobile has an
			// action: it opens the localized UpdateUrl after ConvertUrl adjusts it.
			switch(Client.Logger.GetPlatform())
			{
				case MagicPlatform.MOBILE:
				{
					string globalConstantsKey = "UpdateUrl";
					string updateUrl = Client.Localizer.Get(globalConstantsKey);
					
					GetManager<WebViewPluginManager>().ConvertUrl(ref updateUrl);
					
					Client.Logger.LogError(LogCat.WEB, "opening url " + globalConstantsKey + " = " + updateUrl, null);
					Application.OpenURL(updateUrl);
					break;
				}
				case MagicPlatform.WEBPLAYER:
				{
					Client.Logger.LogAssert("StateCheckVersion: MAINBUNDLEUPDATE_REQUIRED handling missing!", null);
					break;
				}
				default:
				{
					Client.Logger.LogAssert("StateCheckVersion: MAINBUNDLEUPDATE_REQUIRED handling missing!", null);
					break;
				}
			}
			
			this.CanPlayOnline = false;
			this.SwitchOut();
		}
		else if(result == UpdateManager.SetOnlineModeResult.RESTART_REQUIRED)
		{
            MagicApplication.Restart();
		}
	}

	private void OnTimerUpdateRetryExhausted()
	{
		// Retry replaces this state with a fresh StateCheckVersion, which starts the whole check
		// again.
		this.SwitchState<StateCheckVersion>();
		this.ShowTransferMessage();
	}

	private void UpdateCheckConnection()
	{
		// Nothing happens until the manager exists and is initialized. Once the field is cleared,
		// every later call returns here.
		if(this.UpdateManager == null || this.UpdateManager.IsInitialized() == false)
		{
			return;
		}

		if(this.UpdateManager.IsVersionCheckFinished() == true)
		{
			string platformSuffix;
			UpdateManager.SetOnlineModeResult result = this.UpdateManager.GetOnlineModeResult();
			
			switch(result)
			{
				case UpdateManager.SetOnlineModeResult.SUCCESS:
				{
					this.CanPlayOnline = true;
					this.SwitchOut();
					break;
				}
				case UpdateManager.SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED:
				{
					// The lambda captures this result for HandleSetOnlineModeResult. On mobile
					// with build target iPhone the text key reads
					// StateCheckVersion.MAINBUNDLEUPDATE_REQUIRED.iPhone.
					this.ShowTransferMessage(()=>{this.HandleSetOnlineModeResult(result);});
					
					platformSuffix = (Client.Logger.GetPlatform() == MagicPlatform.MOBILE) ? Client.Logger.GetBuildTarget().ToString() : Client.Logger.GetPlatform().ToString();
					this.MessageState.SetText(Client.Localizer.Get("StateCheckVersion."+result+"."+platformSuffix));
					break;
				}
				case UpdateManager.SetOnlineModeResult.RESTART_REQUIRED:
				{
					this.ShowTransferMessage(()=>{this.HandleSetOnlineModeResult(result);});
					this.MessageState.SetText(Client.Localizer.Get("StateCheckVersion."+result+"."+Client.Logger.GetPlatform()));
					break;
				}
				default:
				{
					// Other results are only logged. Clearing the manager below still stops
					// polling, and the delayed callback then returns early.
					Client.Logger.Log("StateCheckVersion: UpdateManager.SetOnlineMode error");
					break;
				}
			}
			
			this.UpdateManager = null;
		}
		else // updater still running
		{
			// The first unfinished poll requests the version history once. The next poll that
			// still finds the check unfinished gives up and offers a retry that restarts the
			// state.
			if(this.TriedToDownloadLatestVersion == false)
			{
				this.UpdateManager.DownloadVersionHistory();
	
				this.TriedToDownloadLatestVersion = true;
			}
			else // tried, but did not finished
			{
				this.UpdateManager = null;
				this.CanPlayOnline = false;
	
				this.ShowTransferMessage(this.OnTimerUpdateRetryExhausted);
				this.MessageState.SetText(Client.Localizer.Get("StateCheckVersion.NotLatestVersionHistory"));
			}
		}
	}

	private void OnUpdateCheckConnection()
	{
		// A check that ended first has shown its own message (with its retry action) already.
		if(this.UpdateManager == null)
		{
			return;
		}
		this.ShowTransferMessage();
	}
}
