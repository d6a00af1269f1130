/*
 * A menu-bar state whose closing stores the pop callback, optionally adds a transition screen,
 * ends the state queue and starts a profile sync.
 */
using System;

public class StateGameMenuBar : StateMenuBar
{
	public StateGameMenuBar()
	{
	}


	protected override void OnPop(Action overridedPopCall, bool allowTransition = true)
	{
		// Stored for the base class, which runs it in place of the normal pop.
		m_OverridedPopCall = overridedPopCall;
		if (allowTransition)
		{
			AddTransitionScreen();
		}

		ClearQueueAndSave(this);
	}


	public static void ClearQueueAndSave(State state)
    {

		// A null state skips both ending the queue and syncing.
		if (state == null)
		{
			return;
		}


		State.Get<StateQueueManager>().EndQueue();
		state.GetState<StateGameSaveGame>().SyncProfileToServer();
    }


}
