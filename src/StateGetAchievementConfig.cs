/*
 * Sends a standard sessionless request for the achievement configuration on entry and hands a
 * non-empty aRZ from the reply to Config.A on ar<AchievementManager>(). CompleteRequest runs on
 * every path, including when the reply has another type.
 */
using Client;

public class StateGetAchievementConfig : StateSendSessionless
{
    public override StateSendSessionless.RequestMode GetRequestMode()
    {
        return StateSendSessionless.RequestMode.Standard;
    }

    protected override void ProcessCommand(i.INetworkRequest cV2AnswerParams)
    {
        Game2.CommandGetAchievementConfig command = cV2AnswerParams as Game2.CommandGetAchievementConfig;
        if (command == null)
        {
            Logger.A("expected CommandGetAchievementConfig, received " + cV2AnswerParams);
            CompleteRequest();
            return;
        }

        if (!string.IsNullOrEmpty(command.aRZ))
        {
            ar<AchievementManager>().Config.A(command.aRZ);
        }

        CompleteRequest();
    }

    public override void OnEnter()
    {
        base.OnEnter();

        this.AddCommand(new Game2.CommandGetAchievementConfig());

        SendRequest();
    }
}
