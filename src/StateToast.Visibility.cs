/// <summary>More of StateToast: whether a toast is shown, and hiding it.</summary>
public partial class StateToast
{
	/// <summary>True while a toast is shown.</summary>
	public bool IsReady
	{
		get { return IsActive(); }
	}

	/// <summary>Closes the shown toast at once, so the next one starts fresh.</summary>
	public void HideToast()
	{
		Close();
	}
}
