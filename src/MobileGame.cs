/*
 * After entering play mode, opens the rate-the-app modal when the prompt manager reports that its
 * rating prompt has time.
 */
using Magic.Framework;

public class MobileGame : Game
{
  public MobileGame()
  {}

  public override void GotoPlayMode()
  {
    base.GotoPlayMode();

    if (State.GetState<PromptManager>().RateTheApp.HasTime())
    {
      ShowModalState<StateGameRateApp>();
    }
  }
}
