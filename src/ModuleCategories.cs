/*
 * Module category flags with one bit per category; Weapons, Defense and Utility each group three
 * bits, and each All_ name aliases one of those groups.
 */
using System;

[Flags]
public enum ModuleCategories
{
    None = 0,
    Ballistic = 1 << 0,
    Energy = 1 << 1,
    Missile = 1 << 2,
    Armor = 1 << 3,
    Shield = 1 << 4,
    System = 1 << 5,
    Engine = 1 << 6,
    Power = 1 << 7,
    Support = 1 << 8,

    Weapons = Ballistic | Energy | Missile,
    All_Weapon = Weapons,
    Defense = Armor | Shield | System,
    All_Tank = Defense,
    Utility = Engine | Power | Support,
    All_Corps = Utility,
    /// <summary>
    /// All covers bits 0 to 8, value 511.
    /// </summary>
    All = Weapons | Defense | Utility,
}
