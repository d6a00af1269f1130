namespace App
{
	/// <summary>Input state the UI panels ask before they react to the pointer.</summary>
	public static class F
	{
		public static class PressInput
		{
			/// <summary>True while no mouse button, touch or confirm key is held.</summary>
			public static bool PrimaryControlsEnabled
			{
				get { return RuntimeFlags.PressInput.IsReady(); }
			}
		}
	}
}
