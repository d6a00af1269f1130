namespace Client
{
	/// <summary>Told when a node enters or leaves the state tree (the tracking listener).</summary>
	public interface eQ
	{
		void OnNodeAttached(ControlNode node);

		void OnNodeDetached(ControlNode node);
	}
}
