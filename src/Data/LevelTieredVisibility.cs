namespace Data
{
    /// <summary>
    /// Visibility of modules that open by player level: the tech tree ones.
    /// </summary>
    public static class LevelTieredVisibility
    {
        public const ModuleVisibility AlwaysVisible = ModuleVisibility.TechTree;
    }
}
