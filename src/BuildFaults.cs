/// <summary>
/// Reasons a ship build is not valid; Valid, value 0, means no fault.
/// </summary>
public enum BuildFaults
{
    Valid = 0,
    NotFull,
    NoPower,
    NoGuns,
    NoEngine,
}
