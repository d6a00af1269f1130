/*
 * Resume overlay for the pause menu: OnEnter loads its layout and wires the button to
 * StateGameRacePaused.ResumeGame. The paused state stacks it, and hides or shows its content.
 */
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateGameRaceOverlay : State
{
	public Button ButtonResume;

	public Canvas CanvasContent;

	public override void OnEnter()
	{
		SetLayout(GuiReader.GetGuiBuilder(this, "StateGameRaceOverlay", null));
		
		ButtonResume.OnClicked = new System.Action<Button>(this.ButtonResume_OnClick);
	}

	public void SetContentVisible(bool show = true)
	{
		CanvasContent.IsVisible = show;
	}
	
	private void ButtonResume_OnClick()
	{
		State.Get<StateGameRacePaused>().ResumeGame();
	}
	
	private void ButtonResume_OnClick(Button button)
	{
		ButtonResume_OnClick();
	}
}
