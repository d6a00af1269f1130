/*
 * Decides from the player's country whether the app may go on, then moves to NextState or leaves.
 * OnEnter first tries the country saved in the local archive store. Only when that is missing or
 * refused does it add a StateGetCountry child, whose result returns through OnStateResult and, on
 * success, ApplyCountry. The shared StateNetworkMessage child shows progress and errors, and the
 * two flags decide what its cancel button does.
 */
using System;
using UnityEngine;
using Magic_Application;

public class StateCheckCountry : State
{
	private const string ProfileKeyCountry = "c"; 
	
    public string Country;
    public State NextState;
	
	private bool HadConnectionError = false;

	private bool NotAllowed = false;
	
	private StateNetworkMessage MessageState;

    public StateCheckCountry ()
    {
    }

    // #### State

	public override void OnStateResult(ControlNode node)
	{
	    base.OnStateResult(node);
		
		// Only a finished StateGetCountry child is handled. A connection failure is checked before
		// a general error.
		StateGetCountry s = node as StateGetCountry;
		if(s != null)
		{
			if(s.HadConnectionError)
			{
				this.ShowConnectionError();
				return;
			}
			else if(s.HadError)
			{
				string errorMessage = s.FinishedBatchRequest.GetErrorMessage();
				this.ShowErrorMessage(errorMessage);
				return;
			}
			
			this.ApplyCountry(s.Country);
        }
	}

	public override void OnEnter()
	{
		base.OnEnter();
		
		this.MessageState = this.AddState<StateNetworkMessage>();
		this.MessageState.OnButtonOkClick = this.MessageState.OnButtonCancelClick = this.OnMessageCancel;
		this.MessageState.OnButtonRetryClick = this.OnMessageRetry;
		
		this.MessageState.SetText(Client.Localizer.Get("StateCheckCountry.Text"));
		this.MessageState.SetButtonActivity(okActivated: true, cancelActivated: true, refreshed: false);
		

	    RuntimeFlags.ArchiveStore profile = new RuntimeFlags.ArchiveStore();
		// A stored country is used without a network request. DlcManager is initialized even when
		// that country is then refused and the lookup runs again.
		this.Country = profile.GetValue(StateCheckCountry.ProfileKeyCountry);

		if(string.IsNullOrEmpty(this.Country) == false)
		{
			GetManager<DlcManager>().Initialize(this.Country);

			if(this.CheckIsCountryAllowed() == true)
			{
				this.ContinueNextState();
				return;
			}
		}
		
		this.AddState<StateGetCountry>();
	}
	
	public override void DrawSkipButton()
	{
		// Drawn only with the debug tools toggle on. It covers the middle half of the scaled width
		// and the top tenth of the screen.
		if(Client.Logger.IsEnabled(RuntimeFlags.FeatureToggles.DebugTools) == false)
		{
			return;
		}
		
		Rect bounds = new Rect(RootNode.ScreenWidthScaled * 0.25f, 0f, RootNode.ScreenWidthScaled * 0.5f, Screen.height * 0.1f);
		
		if(GUI.Button(bounds, "Skip"))
		{
			this.ContinueNextState();
		}
	}
	
	// #### Callbacks

	public void ApplyCountry(string country)
	{
		this.Country = country;
		
		GetManager<DlcManager>().Initialize(this.Country);
		
		RuntimeFlags.ArchiveStore profile = new RuntimeFlags.ArchiveStore();
		// The country is saved before the check, so a refused country is also kept for the next
		// start.
		profile.Add(StateCheckCountry.ProfileKeyCountry, country);

		if(this.CheckIsCountryAllowed() == true)
		{
			this.ContinueNextState();
		}
		else
		{
			this.NotAllowed = true;
			this.MessageState.SetText(Client.Localizer.Get("StateCheckCountry.NotAllowed"));
			// Cancel is off for the iPhone build target, and okay is always off here.
			this.MessageState.SetButtonActivity(okActivated: false, cancelActivated: Client.Logger.GetBuildTarget() == MagicBuildTarget.iPhone ? false : true, refreshed:true);
		}
	}
	
	private void OnMessageCancel()
	{
		// Cancel quits after a connection error or a refused country. Otherwise, for example
		// during the initial lookup text, it switches to the connection error prompt, which offers
		// retry.
		if(this.HadConnectionError == true || this.NotAllowed == true)
		{
            Client.Logger.QuitApp();
		}
		else
		{
			this.ShowConnectionError();
		}
	}
	
	private void OnMessageRetry()
	{
		// Retry starts a fresh StateCheckCountry, which reruns OnEnter.
		this.SwitchState<StateCheckCountry>();
	}

	
	// #### Misc
	
	private bool CheckIsCountryAllowed()
	{
		// Returns true when RestrictedCountries is empty, or when one comma-separated entry equals
		// Country ignoring case; "de,at" with Country "AT" matches the second entry.
		XmlGameSettings settings = (XmlGameSettings)GetManager<GameArgumentsBase>().GameSettings;
		if(string.IsNullOrEmpty(settings.RestrictedCountries) == true)
		{
		    return true;
		}
		
		string[] restrictedCountryArray = settings.RestrictedCountries.Split(',');

		for (int i = 0; i < restrictedCountryArray.Length; i++)
		{
			string country = restrictedCountryArray[i];
			if(country.Equals(this.Country, StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
		}

	    return false;
	}

	private void ShowErrorMessage(string message)
	{
		if(string.IsNullOrEmpty(message) == true)
		{
			message = Client.Localizer.Get("StateNetworkTransfer.Text.ConnectionFailed");
		}

		this.MessageState.SetText(message);
		this.MessageState.SetButtonActivity(okActivated: false, cancelActivated: true, refreshed:true);
	}
	
	private void ShowConnectionError()
	{
		this.HadConnectionError = true;
		
		this.MessageState.SetText(Client.Localizer.Get("StateCheckCountry.Text.ConnectionError"));
		this.MessageState.SetButtonActivityWithRetry(okActivated: false, cancelActivated: Client.Logger.GetBuildTarget() == MagicBuildTarget.iPhone ? false : true, refreshed:true);
	}

	private void ContinueNextState()
	{
		// Does nothing unless this state has been started. With no NextState it just switches out.
		if(this.HasBeenStarted() == false)
		{
			return;
		}
		
		if(this.NextState != null)
		{
			this.SwitchState(this.NextState);
		}
		else
		{
			this.SwitchOut();
		}
	}
}
