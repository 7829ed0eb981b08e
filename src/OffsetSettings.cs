using System;

/// <summary>
/// [Serializable] lets Unity save these public fields inline. The trigger names the event a rule
/// applies to.
/// </summary>
[Serializable]
public class OffsetSettings
{
    public enum Trigger { Login, BuySp, BattleEnd }

    public int offset;
    public int maxOffset;

    public Trigger trigger;

    public int minLevel;
    public int maxLevel;

    public int battles;
    public bool premium;
    public int daysFromLastLogin;
}
