using System.Collections.Generic;

using Magic.Game.Server.Commands;
using Magic.Game.Server.Commands.Responses;

/// <summary>
/// This state can be used as substate of other states in order to send a player info request to the server.
/// The command is sent when the state is entered.
/// After the command was sent and the server replied, the request of this state is completed.
/// </summary>
public class StateGetPlayersByFbId : StateSendSessionless
{
    /// <summary>
    /// Must be set before entering, because OnEnter sends it with the command. It is cleared on
    /// exit.
    /// </summary>
    public string Fbid;

    /// <summary>
    /// Reset to an empty list on every enter, so after a failed or empty reply callers see no nicks
    /// instead of the previous result.
    /// </summary>
    public List<string> Nicks;

    /// <returns>The type of the send timeout.</returns>
    public override RequestMode GetRequestMode()
    {
        return StateSendSessionless.RequestMode.Standard;
    }

    protected override void ProcessCommand(i.INetworkRequest request)
    {
        var command = request as Game2.gy;

        // A missing or faulty reply still completes the request, so the parent does not wait
        // forever.
        if(command == null || command.e())
        {
            CompleteRequest();
            return;
        }

        Nicks = command.aSk;
        CompleteRequest();
    }

    public override void OnExit()
    {
        Fbid = null;

        base.OnExit();
    }

    public override void OnEnter()
    {
        base.OnEnter();

        Nicks = new List<string>();
        
        Game2.gy command = new Game2.gy(this, Fbid);
        AddCommand(command);

        SendRequest();
    }
}
