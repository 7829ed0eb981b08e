/// <summary>
/// Purchase outcome events: PurchaseEvent carries hard and soft amounts used, new hard and soft
/// values, a success flag and a failure reason; subclasses add a ship id or a mod index.
/// </summary>
public class FFAShipPurchaseEvent : PurchaseEvent
{
    public string ShipId { get; set; }
}

public class PurchaseEvent : EventManager.IEvent
{
    public int HardUsed;
    public int NewHardValue;
    public int NewSoftValue;
    public string FailureReason;
    public int SoftUsed;
    public bool Success;
}

public class ShipUpgradeEvent : PurchaseEvent
{
    public ShipUpgradeEvent(int modIndex)
    {
        ModIndex = modIndex;
    }

    public int ModIndex { get; }
}
