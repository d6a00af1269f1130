/// <summary>
/// Session state holding a Facebook user's token, id and name; id, aqU and accessToken are
/// read-only aliases for them.
/// </summary>
public class FbSession : State 
{
    public class FacebookUser 
    {
        public string AccessToken;
        public string UserId;
        public string UserName;
        public string id => UserId;
        public string aqU => UserId;
        public string accessToken => AccessToken;
    }

    public FacebookUser UserInfo;
}
