namespace RuntimeFlags
{
	/// <summary>
	/// Message to the HUD to apply the hide-GUI setting (GsGuiHide) again.
	/// </summary>
	public class HudSignal
	{
	}
}
