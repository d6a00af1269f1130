namespace Magic.Gui.Unity
{
	/// <summary>
	/// Base of the debug overlay: back (or Escape) goes through OnBack, which closes the menu;
	/// SetContentVisible shows or hides the content area the subclasses lay out.
	/// </summary>
	public class StateDebugMenu : global::State
	{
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
