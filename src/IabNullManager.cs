/*
 * Billing manager that installs the null billing plugin from State as its child and BillingPlugin,
 * and returns empty products whatever JSON arrives.
 */
using Client;
using ProtoBuf;
public class IabNullManager : IabManager
{
    public IabNullManager()
    {
    }

    protected override ProductEntry CreateProduct(string json)
    {
        return new ProductEntry();
    }

    public override void Setup()
    {
        base.Setup();

        Logger.Info(LogCat.IN_APP_PURCHASE, "IabNullManager with NullPlugin added");

        IabNullPlugin plugin = State.Get<IabNullPlugin>();
        this.Add(plugin);
        this.BillingPlugin = plugin;
    }
}
