/// <summary>
/// Abstract contract for inventory state: an initialized flag, error reporting, item prices and
/// counts, the inventory and the edition id.
/// </summary>
public abstract class EconomyManagerBase : State
{
    public abstract bool InventoryInitialized { get; set; }
    public abstract void ReportInventoryError(string reason);
    public abstract string GetItemPrice(int banana, bool ripe = false);
    public abstract InAppInventoryItems GetInventory();
    public abstract int GetItemCount(AchievementsAndAds.AchievementKey key);
    public abstract string GetEditionId();
}
