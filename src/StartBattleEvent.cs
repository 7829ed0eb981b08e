/*
 * Event with player and enemy opponent data, a reroll count and a campaign flag.
 */
using Data;

public class StartBattleEvent : EventManager.IEvent
{
    public OpponentData EnemyData;
    public OpponentData PlayerData;
    public int Rerolls;
    public bool IsCampaign { get; set; }
}
