/*
 * Requests a country value without a session and stores the reply in Country. OnEnter queues and
 * sends a Game2.gq command. ProcessCommand reads the reply, and CompleteRequest sets requestFailed
 * on a command error.
 */
using UnityEngine;

using Magic.Game.Server.Commands;
using Magic.Game.Server.Commands.Responses;

public class StateGetCountry : StateSendSessionless
{
    public string Country;

    private bool requestFailed;

    /// <returns>The type of the send timeout.</returns>
    public override RequestMode GetRequestMode()
    {
        return StateSendSessionless.RequestMode.Standard;
    }

    protected override void ProcessCommand(i.INetworkRequest request)
    {
        var command = request as Game2.gq;

        // A reply of any other type is logged and counted as failed, and Country keeps its old
        // value.
        if (command == null)
        {
            Client.Logger.A("expected CommandGetCountry, received " + request);
            requestFailed = true;
            CompleteRequest();
            return;
        }

        Country = command.arF;
        CompleteRequest();
    }

    public override void OnEnter()
    {
        base.OnEnter();

        // requestFailed is never cleared in this class, so after one failure every later entry
        // calls b() and sends nothing.
        if(requestFailed)
        {
            b();
            return;
        }

        AddCommand(new Game2.gq(this));

        SendRequest();
    }

    protected override void CompleteRequest()
    {
        if (HadError && !HadConnectionError)
        {
            Client.Logger.a(GetType().Name + " failed, command error");
            requestFailed = true;
        }
        base.CompleteRequest();
    }
}
