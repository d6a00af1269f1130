/*
 * Caches the game edition as XmlGameEdition on each entry, before running the base duel track
 * update.
 */
using Magic.Gui.Unity.Controls;

public class StateGameMobileMenuUpdateDuelTracks : StateGameMenuUpdateDuelTracks
{
  private XmlGameEdition MobileGameEdition;

  public override void OnEnter()
  {
    MobileGameEdition = State.GetState<GameArgumentsBase>().Edition 
      as XmlGameEdition;

    base.OnEnter();
  }
}
