/// <summary>The social network ids a profile's Player.SocialNetworkType holds (-1 none).</summary>
public static class SocialNetworkType
{
	public const int SN_FACEBOOK = 2;
}
