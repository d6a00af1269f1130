/// <summary>
/// The licence prompt as the game shows it: StateLicenseFeedback entered over the main menu,
/// which refreshes its licence state once the prompt is up.
/// </summary>
public class StateGameMenuLicense : StateLicenseFeedback
{
}
