using System.Collections.Generic;
using System.Text;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Magic.Gui.Unity
{
	/// <summary>
	/// A text console shown over the debug menu: the lines given to Print and, once Listen has run,
	/// what the log is given, newest last, in the layout's TextOutput. Back closes it.
	/// </summary>
	public class StateConsoleBase : global::State
	{
		private const int MaxLines = 100;

		public Text TextOutput;

		private readonly List<string> lines = new List<string>();

		private bool listening;

		/// <summary>From now on the console also collects the log's messages.</summary>
		public void Listen()
		{
			if (!listening)
			{
				Client.Logger.Written += Print;
				listening = true;
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();
			GuiReader.LoadState(this, "StateConsole", null);
			Refresh();
		}

		/// <summary>Adds a line; one equal to the last is dropped, so a message logged every frame shows once.</summary>
		public void Print(string line)
		{
			if (lines.Count > 0 && lines[lines.Count - 1] == line)
			{
				return;
			}
			lines.Add(line);
			if (lines.Count > MaxLines)
			{
				lines.RemoveAt(0);
			}
			Refresh();
		}

		private void Refresh()
		{
			if (TextOutput == null || !IsActive())
			{
				return;
			}
			StringBuilder text = new StringBuilder();
			foreach (string line in lines)
			{
				text.AppendLine(line);
			}
			TextOutput.Set(text.ToString());
		}

		public override void HandleEscape(ref bool handled)
		{
			base.HandleEscape(ref handled);
			if (!handled)
			{
				Close();
				handled = true;
			}
		}
	}
}
