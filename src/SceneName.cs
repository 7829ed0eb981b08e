/// <summary>
/// Scene names; None is 0, the default, and names no scene.
/// </summary>
public enum SceneName
{
    None,
    LoadShipyard,
    IntroScene,
    NamePrompt,
    PlayerMenu,
    RerollScene,
    PrepareMission,
    BattleScene,
    BlackMarket,
}
