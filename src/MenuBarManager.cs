/*
 * Tracks the states that own a menu bar in registration order and decides whose bar is shown.
 * Registering normally hides every registered bar and shows the new state's, but a registered
 * modal or LastMenuBar state can keep the newcomer's bar hidden. Unregistering shows the bar of
 * the last state left in the list. Showing or hiding sets the visibility of the state's
 * "CanvasMenuBar" canvas and sends MenuBarVisibilityArgs to that state.
 */
using Client;
using Magic.Gui.Unity.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MenuBarManager : State
{
	public class MenuBarVisibilityArgs
	{
		public bool Visible;
	}

	private List<State> barStates;

    public MenuBarManager()
	{
	}

	public List<State> BarStates
	{
		get
		{
			return this.barStates;
		}
	}

    /// <summary>
    /// The list is created only here, so the other methods assume this override has run first.
    /// </summary>
    public override void a()
	{
		base.a();
		this.barStates = new List<State>();
	}

	public void HideAllBars()
	{
		Logger.A(LogCat.STATE, "MenuBarManager hide all");
		using (List<State>.Enumerator enumerator = this.barStates.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				State current = enumerator.Current;
				this.ShowBar(current, false);
			}
		}
	}

	public void RegisterState(State state)
	{
		Logger.A(LogCat.STATE, "MenuBarManager registering: " + state.name);
	    bool flag;
		// A modal or LastMenuBar state is disabled only by an already registered LastMenuBar
		// state; any other state is disabled when it is marked IsDisabledByModalState, when a
		// modal state is registered, or when a LastMenuBar state is registered.
		if (state.LastMenuBar || state.IsModal)
		{
			flag = false;
		}
		else
		{
			if (!state.IsDisabledByModalState)
			{
			    flag = this.barStates.Any(MenuBarManager.IsModalState);
			}
			else
			{
				flag = true;
			}
		}
		bool disabled = flag;
		disabled |= this.barStates.Any(MenuBarManager.IsLastMenuBar);

	    flag = (!disabled);
	    // Other bars are hidden only when the newcomer will be shown; a disabled newcomer leaves
	    // the current bars as they are.
	    if (!disabled)
	    {
	        this.HideAllBars();
	    }
	    else
		{
			Logger.A(LogCat.STATE, "MenuBarManager state " + state.name + " is disabled by modal state");
		}
		// Re-registering keeps the state's original position, so the last-state choice in
		// UnregisterState follows first registration.
		if (!this.barStates.Contains(state))
		{
			Logger.A(LogCat.STATE, "MenuBarManager adding state: " + state.name);
			this.barStates.Add(state);
		}
		this.ShowBar(state, flag);
	}

	public void UnregisterState(State state)
	{
		// Removing an unregistered state changes nothing, but the last remaining bar is still
		// shown, without the modal checks used in RegisterState.
		this.barStates.Remove(state);
		Logger.A(LogCat.STATE, "MenuBarManager show last");
		if (this.barStates.Count > 0)
		{
			this.ShowBar(this.barStates[this.barStates.Count - 1], true);
			return;
		}
		Logger.A(LogCat.STATE, "MenuBarManager no last state found");
	}

	public void ShowBar(State state, bool visible)
	{
		Magic.Gui.Unity.Controls.Canvas canvas;

		// Does nothing when the state has no root control or no "CanvasMenuBar" canvas; a
		// StateMenuBar additionally gets the visibility through d().
		if (this.TryGetMenuBarCanvas(state, out canvas))
		{

            Logger.A(LogCat.STATE, "MenuBarManager show bar of state " + state.name + ": " + visible);
            canvas.Visible = visible;
            state.A(new MenuBarVisibilityArgs
            {
                Visible = visible
            }, true, true);
            if (state is StateMenuBar)
            {
                ((StateMenuBar)state).d(visible);
            }
        }
    }

    private bool TryGetMenuBarCanvas(State state, out Magic.Gui.Unity.Controls.Canvas canvas)
	{
		if (state != null && state.RootControl != null)
		{
		    canvas = state.RootControl.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasMenuBar");
		    return canvas != null;
        }
		canvas = null;
		return false;
	}

	private static bool IsModalState(State state)
	{
		return state.IsModal;
	}

	private static bool IsLastMenuBar(State state)
	{
		return state.LastMenuBar;
	}
}
