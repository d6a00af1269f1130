/*
 * A mobile duel result screen that adds nothing to its base beyond an empty constructor.
 */
using Magic.Gui.Unity.Controls;

public class StateGameMobileRaceDuelResult : StateGameRaceDuelResult
{
  public StateGameMobileRaceDuelResult()
  {}
}
