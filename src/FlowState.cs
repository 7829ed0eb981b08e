/// <summary>
/// Flow steps in declared order; Started equals Buy1 and ModuleSelectionDone equals Battle3.
/// </summary>
public enum FlowState
{
    Buy1,
    Build1,
    Battle1,
    Tech1,
    Build2,
    Battle2,
    Buy2,
    Build3,
    Battle3,
    Nickname,
    AfterFlow,
    AlmostDone,
    AllDone,

    Started = Buy1,
    ModuleSelectionDone = Battle3,
}
