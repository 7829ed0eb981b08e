/*
 * Immutable record of how a battle ended: the outcome, the enemy name, the final blow text, both
 * ship blueprints, and module categories for the killing blow and for each side's favorite weapon.
 */
namespace Battle
{
    public struct BattleEndContext
    {
        /// <summary>
        /// All fields are readonly and set only by the constructor; a default-constructed value has
        /// false, null strings and blueprints, and zero-valued categories.
        /// </summary>
        public readonly bool IsVictory;
        public readonly string EnemyName;
        public readonly string KillingBlow;
        public readonly Data.Blueprint PlayerShip;
        public readonly Data.Blueprint EnemyShip;
        public readonly ModuleCategories KillingModuleCategory;
        public readonly ModuleCategories PlayerFavoriteWeapon;
        public readonly ModuleCategories EnemyFavoriteWeapon;

        public BattleEndContext(bool isVictory, string enemyName, string killingBlow, Data.Blueprint playerShip, 
            Data.Blueprint enemyShip, ModuleCategories killingModuleCategory, ModuleCategories playerFavoriteWeapon,
            ModuleCategories enemyFavoriteWeapon)
        {
            IsVictory = isVictory;
            EnemyName = enemyName;
            KillingBlow = killingBlow;
            PlayerShip = playerShip;
            EnemyShip = enemyShip;
            KillingModuleCategory = killingModuleCategory;
            PlayerFavoriteWeapon = playerFavoriteWeapon;
            EnemyFavoriteWeapon = enemyFavoriteWeapon;
        }
    }
}
