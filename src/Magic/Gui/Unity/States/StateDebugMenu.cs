namespace Magic.Gui.Unity
{
	/// <summary>
	/// Base of the debug overlay: back (or Escape) goes through OnBack, which closes the menu;
	/// SetContentVisible shows or hides the content area the subclasses lay out. F1 opens and closes
	/// it (Toggle) in the editor or where the DebugTools flag is on.
	/// </summary>
	public class StateDebugMenu : global::State
	{
		/// <summary>Opens the game's debug menu over the running states, or closes it when open.</summary>
		public static void Toggle()
		{
			if (!Client.Logger.IsEditor && !Client.Logger.IsEnabled(RuntimeFlags.FeatureToggles.DebugTools))
			{
				return;
			}
			StateDebugMenu menu = ar<StateDebugMenu>();
			if (menu.au())
			{
				menu.Close();
			}
			else
			{
				ar<StateConsoleBase>().Listen();
				global::MagicApplication.Instance.d(menu);
			}
		}

		/// <summary>True while the content area is shown.</summary>
		public bool ContentVisible { get; private set; }

		public virtual void OnBack()
		{
			Close();
		}

		public virtual void SetContentVisible(bool visible = true)
		{
			ContentVisible = visible;
		}

		public override void HandleEscape(ref bool handled)
		{
			base.HandleEscape(ref handled);
			if (!handled)
			{
				OnBack();
				handled = true;
			}
		}
	}
}
