using System.Collections.Generic;
using System.Text;
using i;

namespace AchievementsAndAds
{
	/// <summary>
	/// Sends the achievement progress gained since the last send, with the race credit that
	/// vouches for it: "achievements" lists "(id,value)" per achievement.
	/// </summary>
	public class SendAchievementsCommand : Data.Models.AchievementCommand
	{
		public SendAchievementsCommand(int credit, Dictionary<int, int> gained) : base(null, "sendachievements")
		{
			StringBuilder list = new StringBuilder();
			foreach (KeyValuePair<int, int> entry in gained)
			{
				list.Append("(").Append(entry.Key).Append(",").Append(entry.Value).Append(")");
			}
			AddParameter("credit", credit);
			AddParameter("achievements", list.ToString());
		}
	}
}
