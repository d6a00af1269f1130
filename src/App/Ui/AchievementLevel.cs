namespace App.Ui
{
	/// <summary>
	/// Stage of an achievement: aWF none reached, aWf the first stage; higher stages are the
	/// numbers above (the config and server send them as ints).
	/// </summary>
	public enum AchievementLevel
	{
		aWF = 0,
		aWf = 1,
		Alps = 2
	}
}
