namespace Client
{
	/// <summary>An install/event attribution service (HasOffers).</summary>
	public interface IAttributionTracker
	{
	}
}
