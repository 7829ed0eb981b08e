/// <summary>
/// Five states of a module parameter upgrade, from no upgrades to upgraded.
/// </summary>
public enum ParameterUpgradeState
{
    UpgradesNotExists,
    Available,
    Locked,
    Unavailable,
    Upgraded,
}
