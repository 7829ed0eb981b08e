using System;

/// <summary>
/// What a ship has loaded. The atoms are what Ship.LoadData loads or unloads; the presets are the
/// target states of the screens. Modules live in cells, so every preset with Modules has Cells.
/// The yard reloads modules, so that leaving the build screen puts back the build's modules.
/// </summary>
[Flags]
public enum ShipLoadState
{
    None = 0,
    Blueprint = 1 << 0,
    Graphics = 1 << 1,
    Outline = 1 << 2,
    SpecialOutline = 1 << 3,
    Cells = 1 << 4,
    ReloadCells = 1 << 5,
    SpecialCells = 1 << 6,
    Modules = 1 << 7,
    ReloadModules = 1 << 8,
    Engines = 1 << 9,
    SupportCanvas = 1 << 10,

    Battle = Blueprint | Graphics | Cells | Modules | Engines,
    Shipyard = Blueprint | Graphics | SpecialOutline | Cells | Modules | ReloadModules | Engines | SupportCanvas,
    BuildUi = Blueprint | Graphics | Outline | Cells | Modules | SupportCanvas,
    BuildUiReload = BuildUi | ReloadCells | ReloadModules,
    BuyUi = Blueprint | Graphics | Outline | Cells | SpecialCells | SupportCanvas,
    Reroll = Blueprint | Graphics | Cells | Modules,
    Reward = Blueprint | Graphics | Cells | Engines,
}
