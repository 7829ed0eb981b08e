/*
 * Plain serializable container of float loot chances, perk chances and reward multipliers, with no
 * logic.
 */
using System;

[Serializable]
public class LootRewardData
{
    public float lootHardChance;
    public float lootSoftChance;
    public float lootExpChance;
    public float perkBaseChance;
    public float perkCumulationChance;
    public float hardMultiplier;
    public float softMultiplier;
    public float xpMultiplier;
}
