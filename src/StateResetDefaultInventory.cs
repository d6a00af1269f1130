/*
 * Uploads the economy's default inventory in sessionless mode, serialized with an empty user id.
 * It completes after the first response that is not an error, whatever that response's type.
 */
using Api.Requests;
using Client;
using i;

public class StateResetDefaultInventory : StateSendSessionless 
{
    public override RequestMode GetRequestMode()
    {
        return RequestMode.Sessionless;
    }

    protected override void ProcessCommand(INetworkRequest c)
    {
        var resetResponse = c as SetInventoryRequest;
        if(resetResponse == null) 
        {
            // A response of another type only logs a warning; the request still completes.
            Logger.LogWarning("10" + c);
        }

        CompleteRequest();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        var gameArgs = GetManager<GameArgumentsBase>();
        var deviceId = gameArgs.Edition.Id;

        var currentInventory = GetManager<EconomyManagerBase>().GetInventory();
        var serializedInventory = currentInventory.SerializeForServer("");
        AddCommand(new SetInventoryRequest(this, deviceId, serializedInventory, false, false));

        SendRequest();
    }
}
