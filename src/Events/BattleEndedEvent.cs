/*
 * Immutable payload describing a finished battle: outcome, battle type, duration, enemy count,
 * level difference, and ships destroyed and lost. Every value is fixed in the constructor and
 * exposed through get-only properties. MissionInfo is optional and takes default(MissionInfo) when
 * omitted, so listeners for battles without a mission receive that default.
 */
using Battle;
using Campaign;

namespace Events
{
    public class BattleEndedEvent : EventManager.IEvent
    {
        public BattleEndedEvent(bool isVictory,
            BattleType battleType,
            float duration,
            int enemyCount,
            int levelDifference,
            int shipsDestroyedCount,
            int shipsLostCount,
            MissionInfo missionInfo = default)
        {
            IsVictory = isVictory;
            BattleType = battleType;
            Duration = duration;
            EnemyCount = enemyCount;
            LevelDifference = levelDifference;
            ShipsDestroyedCount = shipsDestroyedCount;
            ShipsLostCount = shipsLostCount;
            MissionInfo = missionInfo;
        }

        public bool IsVictory { get; }
        public BattleType BattleType { get; }
        public float Duration { get; }
        public int EnemyCount { get; }
        public int LevelDifference { get; }
        public MissionInfo MissionInfo { get; }
        public int ShipsDestroyedCount { get; }
        public int ShipsLostCount { get; }
    }
}
