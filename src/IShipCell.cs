/// <summary>
/// A ship grid cell that reports whether it is empty.
/// </summary>
public interface IShipCell
{
    bool IsEmpty { get; }
}
