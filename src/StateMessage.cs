using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>A modal message whose text label the caller fills (layout "StateMessage"); the back key closes it.</summary>
public class StateMessage : State
{
	[OptionalField]
	public Label Text;

	public override void Initialize()
	{
		base.Initialize();
		GuiReader.LoadState(this, "StateMessage", null);
	}

	public override void OnEnter()
	{
		base.OnEnter();
		IsModal = true;
	}

	public override void CanClose(ref bool canClose)
	{
		canClose = true;
	}
}
