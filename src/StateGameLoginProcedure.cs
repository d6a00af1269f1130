/// <summary>
/// The game's background login (queued by the main menu for a stored profile): the common login
/// procedure, and when it ends a LoginFinishedEvent to every state, so the menus refresh what
/// depends on the session (duel invitations, badges).
/// </summary>
public class StateGameLoginProcedure : StateLoginProcedure
{
	public class LoginFinishedEvent
	{
		public bool Success;
	}

	public override void Finish()
	{
		bool success = !HadError;
		base.Finish();
		ControlNode.PostNotification(new LoginFinishedEvent { Success = success }, true);
	}
}
