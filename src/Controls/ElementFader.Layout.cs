namespace Controls
{
	/// <summary>Layout scale and showing of a fader's elements.</summary>
	public partial class ElementFader
	{
		protected float scaleX = 1f;
		protected float scaleY = 1f;

		/// <summary>Takes the HUD's layout scale; a view lays its elements out at this scale.</summary>
		public virtual void A( float scaleX, float scaleY )
		{
			this.scaleX = scaleX;
			this.scaleY = scaleY;
			OnFadeStep( scaleX < scaleY ? scaleX : scaleY, 1f );
		}

		/// <summary>Shows the view: every element is back at its base alpha.</summary>
		public virtual void A()
		{
			Reset();
		}
	}
}
