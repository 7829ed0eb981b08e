namespace Battle
{
    /// <summary>
    /// The value is the Time.timeScale of the speed.
    /// </summary>
    public enum BattleSpeed
    {
        X1 = 1,
        X2 = 2,
    }
}
