/*
 * Tab container that switches between the player profile and the achievements sub-states through
 * two radio buttons. ShowSubState syncs the radio button, leaves the previous sub-state and calls
 * the new one, so only one of them runs at a time. Initialize starts on the profile tab.
 */
using UnityEngine;

using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using Magic.Game.Common.Profile;

public class StateProfile : State
{
	public RadioButton RadioButtonAchievements;
	public RadioButton RadioButtonProfile;

	private State mSubState;

	public override void Initialize()
	{
		base.Initialize();

		mSubState = null;

		Read(GuiReader.ReadLayout(this, "StateProfile", null));

		RadioButtonProfile.CallBack = ShowPlayerProfile;
		RadioButtonAchievements.CallBack = ShowPlayerAchievements;

		ShowSubState(State.GetInstance<StatePlayerProfile>());
	}

	protected void ShowSubState(State state)
	{
		if (state is StatePlayerProfile)
		{
			RadioButtonProfile.LocalSet(true);
		}
		else if (state is StateGameAchievements)
		{
			RadioButtonAchievements.LocalSet(true);
		}

		// Choosing the tab that is already open again leaves that sub-state and calls it afresh.
		if (null != mSubState)
		{
			mSubState.LeaveState();
		}

		CallState(state);

		mSubState = state;
	}

	// Called from the UI
	private void ShowPlayerProfile(Button button)
	{
		ShowSubState(State.GetInstance<StatePlayerProfile>());
	}

	// Called from the UI
	private void ShowPlayerAchievements(Button button)
	{
		ShowSubState(State.GetInstance<StateGameAchievements>());
	}
}
