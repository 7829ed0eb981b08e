public enum ParameterUpgradeState
{
    Available,
    Locked,
    Unavailable,
    Upgraded,
    UpgradesNotExists,
}
