/*
 * Fetches the competition calendar for the current edition id on entry. If the reply's arE is
 * present, the reply goes to ApplyServerTimeReply, its are value is stored on
 * StateGameMenuActivateTracks, the track activation config is updated from arE, and a
 * CalendarUpdatedEvent is sent. CompleteRequest runs on every path.
 */
using Client;

public class StateGetCompetitionCalendar : StateSendSessionless
{
    public StateGetCompetitionCalendar()
        : base()
    {
    }

    public override StateSendSessionless.RequestMode GetRequestMode()
    {
        return StateSendSessionless.RequestMode.Standard;
    }

    protected override void ProcessCommand(i.INetworkRequest cV2AnswerParams)
    {
        Game2.CommandGetCompetitionCalendar command = cV2AnswerParams as Game2.CommandGetCompetitionCalendar;
        if (command == null)
        {
            Logger.A("expected CommandGetCompetitionCalendar, received " + cV2AnswerParams);
            CompleteRequest();
            return;
        }

        if (null != command.arE)
        {
            this.ar<StateServerTimeManager>().ApplyServerTimeReply(command);
            this.ar<StateGameMenuActivateTracks>().RealtimeSinceLastCalendar = command.are;
            this.ar<UserConfigManager>().Config.TrackActivation.UpdateXml(command.arE);

            ControlNode.A(new CalendarUpdatedEvent(), true);
        }

        CompleteRequest();
    }

    public override void OnEnter()
    {
        base.OnEnter();

        var args = this.ar<GameArgumentsBase>();
        var editionId = args.Edition.Id;

        Game2.CommandGetCompetitionCalendar p = new Game2.CommandGetCompetitionCalendar(this, editionId);
        this.AddCommand(p);

        SendRequest();
    }

    /// <summary>
    /// Carries no data, so it only signals that a calendar reply has been applied.
    /// </summary>
    public class CalendarUpdatedEvent { }
}
