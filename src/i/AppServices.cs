namespace i
{
	/// <summary>
	/// Base of the swipe controllers (App.Ui.SwipeController): the axis a swipe area scrolls
	/// along, which B() reports.
	/// </summary>
	public class AppServices
	{
		/// <summary>
		/// The swipe axis. UpperLeft and Lower are the names some callers use for the two axes.
		/// </summary>
		public enum TouchState
		{
			None,
			Horizontal,
			Vertical,
			UpperLeft = Horizontal,
			Lower = Vertical
		}

		/// <summary>
		/// The axes under the names paged swipe areas use.
		/// </summary>
		public static class iB
		{
			public const TouchState aYi = TouchState.Horizontal;

			public const TouchState aYJ = TouchState.Vertical;
		}

		protected TouchState direction;

		public AppServices()
		{
		}

		public AppServices(TouchState direction)
		{
			this.direction = direction;
		}

		public TouchState B()
		{
			return this.direction;
		}
	}
}
