namespace Client
{
	/// <summary>
	/// What GuiReader returns for a state's layout file: the root of the control tree, which
	/// remembers the layout it was read from.
	/// </summary>
	public class GuiLayout
	{
		/// <summary>The layout name it was read from ("StateMenuMain"); empty for controls built in code.</summary>
		public string LayoutName = string.Empty;

		public string A()
		{
			return LayoutName;
		}
	}
}
