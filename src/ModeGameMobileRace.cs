/*
 * Gives the race mode a LiveRaceControls sampler. Once it exists, the HUD builds its input view
 * before the scheme applies its layout to that view. Racing lines stay hidden whatever value is
 * requested.
 */
using Magic.Platform.State;
using UnityEngine;

/// <summary>
/// Implementation of mobile race controller.
/// </summary>
public class ModeGameMobileRace : ModeGameRace
{
    public override global::Physics.InputSampler CreateLiveControls()
    {
        return new App.Automation.LiveRaceControls();
    }

    public override void OnLiveControlsCreated()
    {
        App.Automation.LiveRaceControls c = this.LiveControls as App.Automation.LiveRaceControls;
        State.ar<Hud>().OnRaceEvent(c.ResetSending());
        c.ResetSending().ApplyLayout(State.ar<Hud>().InputView as global::Controls.HudInputView);
    }

    protected override void SetRacingLinesVisible(bool visible)
    {
        base.SetRacingLinesVisible(false);
    }
}
