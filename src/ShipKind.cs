/// <summary>
/// Three values naming a ship's kind: Build, Battle or Demo.
/// </summary>
public enum ShipKind
{
    Build,
    Battle,
    Demo,
}
