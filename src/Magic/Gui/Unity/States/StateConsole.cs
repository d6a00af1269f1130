namespace Magic.Gui.Unity
{
	/// <summary>The game's debug console: on entry it prints the tree of states that are entered.</summary>
	public class StateConsole : StateConsoleBase
	{
		public override void OnEnter()
		{
			base.OnEnter();
			Print("States:");
			PrintTree(global::ControlNode.Root, 1);
		}

		private void PrintTree(global::ControlNode node, int depth)
		{
			foreach (global::ControlNode child in node.ChildList)
			{
				Print(new string(' ', depth * 2) + child.GetType().Name);
				PrintTree(child, depth + 1);
			}
		}
	}
}
