namespace Magic.Game.Common.User
{
	/// <summary>
	/// First init state: its subclass adds the start-up children in Start; it closes once the last
	/// of its child states has reported back and closed.
	/// </summary>
	public class StateInitApplication : global::State
	{
		public override void OnStateResult(ControlNode child)
		{
			base.OnStateResult(child);
			if (children.Count == 0)
			{
				Close();
			}
		}
	}
}
