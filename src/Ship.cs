/*
 * Runs one ship's grid of cells and placed modules, both in the ship builder and in battle.
 * LoadData brings the ship up in layers (blueprint, graphics, outline, cells, modules, engine
 * jets, support canvas) and records each in LoadState, so repeated loads are skipped and unloads
 * undo only what exists. In the builder, placement checks, tutorial steps, mod masks and a
 * five-slot undo ring edit the grid and the typed module lists. StartBattle then sets layers,
 * mass, engine power, a trigger collider and movement states. Update and FixedUpdate drive power
 * cycling, movement, warping and speed caps, while the damage methods route hits through shields
 * to modules until no module remains.
 */
using System.Linq;
using DG.Tweening;
using Extensions;

public class Ship : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Cells are indexed [x, y], with y = 0 as the bottom row. LoadCells builds the grid at
    /// blueprint width by height and UnloadCells sets it back to null, which is why many methods
    /// check it before use.
    /// </summary>
    private ShipCell[,] _grid;
    [UnityEngine.SerializeField]
    private ShipCell _cellPrefab;

    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_offlineEffect;
    [UnityEngine.SerializeField]
    private System.Collections.Generic.List<UnityEngine.AudioClip> m_impactSounds;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_engineJetPrefab;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject m_uiPowerParticle;
    [UnityEngine.SerializeField]
    private WarpEffect m_warpEffect;
    [UnityEngine.SerializeField]
    private UnityEngine.AudioClip m_afterBurnerAudioClip;
    [UnityEngine.SerializeField]
    private UnityEngine.Transform _transform;
    [UnityEngine.SerializeField]
    private ShipGraphics _shipGraphics;

    /// <summary>
    /// Scratch list for GetRandomDamagedAliveModule. It is cleared on each call, so its contents
    /// are only meaningful until the next call.
    /// </summary>
    private readonly System.Collections.Generic.List<ShipBuilding.Modules.Module> _tempModules = new System.Collections.Generic.List<ShipBuilding.Modules.Module>();
    /// <summary>
    /// Local z offsets: LoadEngines places engine jets at -0.1 and PlaceModule places modules at
    /// -0.3, so the two sit at different depths above the cells.
    /// </summary>
    private const float ENGINE_DEPTH = -0.1f;
    private const float MODULE_DEPTH = -0.3f;
    [UnityEngine.SerializeField]
    private float m_healthAlphaFadeDelay = 5;
    [UnityEngine.SerializeField]
    private float m_healthAlphaFadeInSpeed = 2;
    [UnityEngine.SerializeField]
    private float m_healthAlphaFadeOutSpeed = 1;
    [UnityEngine.SerializeField]
    private float m_dodgeDistanceMultiplier = 2;
    /// <summary>
    /// Length of one power cycle in seconds. UpdatePowerLogic advances _currentPowerCycle from 0 to
    /// 1 over this period.
    /// </summary>
    private const float PowerCyclePeriod = 5f;
    /// <summary>
    /// Holds every live module. The typed lists below are subsets of the same objects, kept in step
    /// by PlaceModule, RemoveModule, ModuleDestroyed and the unload methods.
    /// </summary>
    private readonly System.Collections.Generic.List<ShipBuilding.Modules.Module> _modules = new System.Collections.Generic.List<ShipBuilding.Modules.Module>();
    private readonly System.Collections.Generic.List<ShipBuilding.Modules.Gun> _guns = new System.Collections.Generic.List<ShipBuilding.Modules.Gun>();
    private readonly System.Collections.Generic.List<ShipBuilding.Modules.ShieldModule> _shields = new System.Collections.Generic.List<ShipBuilding.Modules.ShieldModule>();
    private readonly System.Collections.Generic.List<ShipBuilding.Modules.Engine> _engines = new System.Collections.Generic.List<ShipBuilding.Modules.Engine>();
    private readonly System.Collections.Generic.List<ShipBuilding.Modules.WarpEngine> _warpEngines = new System.Collections.Generic.List<ShipBuilding.Modules.WarpEngine>();
    private readonly System.Collections.Generic.List<EngineAnimator> _engineJets = new System.Collections.Generic.List<EngineAnimator>();
    /// <summary>
    /// Active afterburner boosts. Their bonuses are summed on every physics step, and each entry is
    /// dropped once its duration runs out.
    /// </summary>
    private readonly System.Collections.Generic.List<Ship.TemporaryBoostData> _speedBoosts = new System.Collections.Generic.List<Ship.TemporaryBoostData>();
    private System.Collections.Generic.List<UnityEngine.Vector2> _collisionPoints = new System.Collections.Generic.List<UnityEngine.Vector2>();
    private float _mass = 1;
    /// <summary>
    /// _hadPower keeps the previous frame's power state, so modules are switched on or off only
    /// when that state changes, not on every frame.
    /// </summary>
    private bool _hadPower = true;
    private bool _hasPower = true;
    private float _engineForce;
    private float _maxVelocity;
    private float _damageReceivedTimer;
    /// <summary>
    /// Position within the current power cycle, from 0 to 1. UpdatePowerLogic compares it with
    /// CurrentPowerRatio to decide whether the ship is powered.
    /// </summary>
    private float _currentPowerCycle;
    /// <summary>
    /// While true, the next CalculateEnginePower call records the total engine area and the total
    /// force and turn. Later calls reuse those figures.
    /// </summary>
    private bool _firstEngineCalculation = true;
    private System.Collections.Generic.List<Ship> _enemies = new System.Collections.Generic.List<Ship>();
    private ShipMovementManager _movementManager;
    private float _relativeAngleToEnemy;
    private float _newRelativeAngle;
    private float _engineTurn;
    private float _maxTurnSpeed;
    private float _currentTurnSpeed;
    /// <summary>
    /// Slot counts used by UpdateImminentDestruction. LoadModules sums the total, and
    /// ModuleDestroyed adds to the destroyed count.
    /// </summary>
    private int _destroyedModuleSlotCount;
    private int _totalModuleSlotCount;
    private bool _isGameOver;
    private bool _isDestroyed;
    private bool _battleStarted;
    private readonly System.Collections.Generic.List<ShipBuilding.Modules.AfterBurner> _afterBurners = new System.Collections.Generic.List<ShipBuilding.Modules.AfterBurner>();
    /// <summary>
    /// Undo snapshots form a ring of at most five entries. _undoIndex points at the newest entry
    /// and is -1 while the list is empty.
    /// </summary>
    private readonly System.Collections.Generic.List<ShipData> _undoList = new System.Collections.Generic.List<ShipData>();
    /// <summary>
    /// Seconds until the next warp. StartBattle and Warp reset it, and UpdateWarp counts it down.
    /// </summary>
    private float _timeToWarp = 5f;
    [UnityEngine.SerializeField]
    private Effect m_finalDestructionExplosionMedium;
    [UnityEngine.SerializeField]
    private Effect m_finalDestructionExplosionLarge;
    [UnityEngine.SerializeField]
    private Effect m_finalDestructionExplosionGiant;
    [UnityEngine.SerializeField]
    private Effect m_finalDestructionExplosionSmall;
    [UnityEngine.SerializeField]
    private UnityEngine.AudioClip m_finalDestructionExplosionSound;
    [UnityEngine.SerializeField]
    private UnityEngine.Transform m_cellContainer;
    private bool _isDestroyExploding;
    private float _destructionTimer;
    private float _engineScale;
    private bool _imminentExploded;
    private float _engineTotalForce;
    private float _engineTotalTurn;
    private int _totalEngineArea;
    /// <summary>
    /// Set once GunsDestroyed has been reported, so that report is sent at most once. PlaceModule
    /// also sets it whenever a placement leaves the ship without guns.
    /// </summary>
    private bool _gunFailureReported;
    private int _realCellCount;
    private UnityEngine.AudioSource _engineLoop;
    private Ship.DodgeSides _dodgeSide;
    private bool _dodgeSideDecided;
    private float _torque;
    /// <summary>
    /// Mod bit masks: _modPreviewMask is -1 (all bits) while mods are previewed and 0 otherwise;
    /// _modHighlightMask marks the mods to highlight.
    /// </summary>
    private int _modPreviewMask;
    private int _modHighlightMask;
    private readonly System.Collections.Generic.HashSet<ShipBuilding.Modules.Module> _tempDamagedModules = new System.Collections.Generic.HashSet<ShipBuilding.Modules.Module>();
    private readonly System.Collections.Generic.List<ShipCell> _tempCells = new System.Collections.Generic.List<ShipCell>();
    private Data.Modules.ModulesData _modulesData;
    private int _undoIndex = -1;
    /// <summary>
    /// Fixed buffer for the RaycastNonAlloc call in GetCellPos. Any hits beyond the twentieth are
    /// dropped.
    /// </summary>
    private readonly UnityEngine.RaycastHit2D[] _raycastResults = new UnityEngine.RaycastHit2D[20];
    /// <summary>
    /// GetBuildFaults reuses this set and returns it to callers, so its contents change on the next
    /// call.
    /// </summary>
    private readonly System.Collections.Generic.HashSet<BuildFaults> _faults = new System.Collections.Generic.HashSet<BuildFaults>();
    private readonly GridSearch.RandomClosestElementSearchStrategy<ShipCell> _searcher = new GridSearch.RandomClosestElementSearchStrategy<ShipCell>();
    /// <summary>
    /// Upper limit on BaseHealthAlpha while the health grid is not forced visible. UpdateHealthGrid
    /// lets it decay toward 0.
    /// </summary>
    private float _trueAlphaMax = 1f;

    private ShipBuilding.SupportCanvas _supportCanvas;

    /// <summary>
    /// Occurs when the ship has warped to its new position.
    /// </summary>
    public event System.Action WarpPerformed;

    /// <summary>
    /// Flag which indicates whether this is trial ship.
    /// </summary>
    /// <value><c>true</c> if this instance is trial; otherwise, <c>false</c>.</value>
    public bool IsTrial { get; set; }

    /// <summary>
    /// Identifier of the specific trial instance of the ship.
    /// </summary>
    /// <value>The ship trial identifier.</value>
    public string ShipTrialId { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is warping.
    /// </summary>
    /// <value><c>true</c> if this instance is warping; otherwise, <c>false</c>.</value>
    public bool IsWarping { get; private set; }

    /// <summary>
    /// Assigned in the inspector. Most positioning, raycast origins and cell-position conversions
    /// go through this transform.
    /// </summary>
    public UnityEngine.Transform Transform
    {
        get
        {
            return _transform;
        }
    }

    /// <summary>
    /// Assigned in Awake from the same GameObject. Impact, movement, warping and the destruction
    /// effect all act on it.
    /// </summary>
    public UnityEngine.Rigidbody2D Rigidbody2D { get; private set; }

    public Ship Parent { get; set; }

    /// <summary>
    /// Reads the blueprint, so it must not be read before LoadBlueprint has run.
    /// </summary>
    public bool IsSpecial => Blueprint.IsSpecial;

    /// <summary>
    /// Running totals of the power that modules draw and produce. AddModulePower and
    /// RemoveModulePower keep them current, and CalculatePowerUsage rebuilds them from _modules.
    /// </summary>
    public float PowerUse { get; private set; }

    public float PowerGain { get; private set; }

    /// <summary>
    /// Flags for the layers that are loaded. Each Load method returns early when its flag is
    /// already set, and each Unload method returns early when the flag is clear.
    /// </summary>
    private ShipLoadState LoadState { get; set; }

    /// <summary>
    /// Health-display opacity in the range 0 to 1, updated every battle frame by UpdateHealthGrid.
    /// </summary>
    public float BaseHealthAlpha { get; private set; }

    /// <summary>
    /// Longest gun range, set in Start by CalculateMinMaxRanges. It stays 0 for a ship with no
    /// guns.
    /// </summary>
    public float MaxRange { get; private set; }

    /// <summary>
    /// Blueprint width and height in cells. The offline effect, warp distances and the destruction
    /// effect size all derive from it.
    /// </summary>
    public UnityEngine.Vector2 GridSize
    {
        get
        {
            return new UnityEngine.Vector2(Blueprint.width, Blueprint.height);
        }
    }

    /// <summary>
    /// Counts the cells that are not empty and caches the count. A result of 0 is not cached, so a
    /// ship with no filled cells recounts on every read.
    /// </summary>
    public int GetRealCellCount
    {
        get
        {
            if (_realCellCount == 0)
            {
                _realCellCount = _grid.Cast<ShipCell>().Count(x => !x.IsEmpty);
            }
            return _realCellCount;
        }
    }

    /// <summary>
    /// A main ship has no Parent. Support ships have one, and LoadData reads the parent's blueprint
    /// to get the support count.
    /// </summary>
    public bool IsMainPlayer => IsMain && IsPlayer;

    public bool IsMain => Parent == null;

    public bool IsSupport => !IsMain;

    public bool IsPlayer { get; set; }

    public int Side { get; set; }

    /// <summary>
    /// Update sets this every battle frame to whether any gun reports InRange. The movement exit
    /// conditions read it through the owner.
    /// </summary>
    private bool IsInRange { get; set; }

    /// <summary>
    /// Mask with only the side's bit set, 2 to the power Side. The raycast in GetCellPos uses it.
    /// </summary>
    public UnityEngine.LayerMask LayerMask { get; private set; }

    public void SetAffectedAreaGraphicOfCellsEnabled(bool enable)
    {
        // Acts only on real build cells; cells of any other type are passed over.
        InvokeOnRealCells<ShipBuilding.Modules.ShipBuildCell>(c => c.SetAffectedAreasGraphicEnabled(enable));
    }

    /// <summary>
    /// The requested visibility is recorded even while the object is inactive, but cells are only
    /// changed when it is active. The instant path switches only real cells; the animated path
    /// switches every grid cell, row by row.
    /// </summary>
    public void SetGridVisibility(bool isVisible, bool instant = false)
    {
        IsGridVisible = isVisible;
        if (!gameObject.activeSelf || !gameObject.activeInHierarchy)
        {
            return;
        }
        if (instant)
        {
            InvokeOnRealCells<ShipCell>(c =>
            {
                if (c != null)
                {
                    c.gameObject.SetActive(isVisible);
                }
            });
        }
        else
        {
            // Rows are visited from the top down, but each row's delay grows with its index, so
            // the bottom row appears at once and the top row last. With a height of 10, row 9
            // waits 9/10 × 0.2 = 0.18 s.
            for (int i = Blueprint.height - 1; i >= 0; i--)
            {
                void ShowRow(int y)
                {
                    for (int x = 0; x < Blueprint.width; x++)
                    {
                        ShipCell cell = _grid[x, y];
                        EnableCellWithVisibility(cell);
                    }
                }

                void EnableCellWithVisibility(ShipCell c)
                {
                    if (c != null)
                    {
                        c.gameObject.SetActive(isVisible);
                    }
                }

                float duration = i / (float)Blueprint.height * 0.2f;
                string id = BlueprintId + i.ToString();
                // Killing any earlier tween with the same id stops a row update that is still
                // pending from a previous call from overriding this one. The third DelayedCall
                // argument makes the tween ignore time scale only when showing.
                DG.Tweening.DOTween.Kill(id, false);
                // The row index is copied so that each closure captures its own row rather than
                // the shared loop variable.
                int copyY = i;
                DG.Tweening.DOVirtual.DelayedCall(duration, () => ShowRow(copyY), isVisible).SetId(id).Play();
            }
        }
    }
    /// <summary>
    /// A gun's area is shown only when both lists are given and both its key and its category
    /// appear in them; if either list is null, every area is hidden. Build cells then redraw their
    /// area graphics.
    /// </summary>
    public void EnableAffectedAreasOfWeapons(System.Collections.Generic.List<string> moduleIds = null, System.Collections.Generic.List<ModuleCategories> categories = null)
    {
        for (int i = 0; i < _guns.Count; i++)
        {
            ShipBuilding.Modules.Gun gun = _guns[i];
            if (moduleIds == null || categories == null)
            {
                gun.EnableAffectedArea(false);
            }
            else if (!moduleIds.Contains(gun.ModuleKey))
            {
                gun.EnableAffectedArea(false);
            }
            else if (!categories.Contains(gun.Category))
            {
                gun.EnableAffectedArea(false);
            }
            else
            {
                gun.EnableAffectedArea(true);
            }
        }
        InvokeOnRealCells<ShipBuilding.Modules.ShipBuildCell>(cell => cell.RefreshAffectedAreasGraphic());
    }

    public System.Collections.Generic.List<ShipBuilding.Modules.Gun> GetGuns()
    {
        // _guns can hold guns of other categories. Only ballistic, energy and missile guns are
        // returned, in a new list.
        return _guns.Where(g => g.Category.EqualsAnyOf(ModuleCategories.Ballistic, ModuleCategories.Energy, ModuleCategories.Missile)).ToList();
    }

    /// <summary>
    /// Hides every gun's area. Unlike EnableAffectedAreasOfWeapons, it does not refresh the cell
    /// graphics.
    /// </summary>
    public void DisableAffectedAreas()
    {
        for (int i = 0; i < _guns.Count; i++)
        {
            _guns[i].EnableAffectedArea(false);
        }
    }

    public bool IsGridVisible { get; private set; }

    /// <summary>
    /// Share of the needed power that is produced. Gain 6 against use 10 gives 0.6. With zero use
    /// and positive gain, float division gives infinity, which keeps the ship powered for the whole
    /// cycle.
    /// </summary>
    public float CurrentPowerRatio => PowerGain / PowerUse;

    /// <summary>
    /// True only after StartBattle, before GameOver, and while the first enemy is not null. All
    /// battle logic in Update and FixedUpdate is gated on it.
    /// </summary>
    public bool isInBattle => _battleStarted && !_isGameOver && _enemies.Count > 0 && _enemies[0] != null;

    /// <summary>
    /// Acts only on the first call; later calls do nothing. Cell GameObjects are destroyed, but
    /// _grid still holds references to them.
    /// </summary>
    public void GameOver()
    {
        if (!_isGameOver)
        {
            _isGameOver = true;
            if (m_warpEffect != null)
            {
                m_warpEffect.Kill();
            }
            if (_grid != null)
            {
                foreach (ShipCell cell in _grid)
                {
                    if (cell != null)
                    {
                        Destroy(cell.gameObject);
                    }
                }                
            }
        }
    }

    /// <summary>
    /// False before cells are loaded. Otherwise true only when every real cell holds a module;
    /// power, guns and engines are not checked.
    /// </summary>
    public bool isValid
    {
        get
        {
            if (_grid == null)
            {
                return false;
            }
            for (int i = 0; i < Blueprint.width; i++)
            {
                for (int j = 0; j < Blueprint.height; j++)
                {
                    if (_grid[i, j].IsReal && _grid[i, j].IsEmpty)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    public bool IsBattleReady()
    {
        // GetBuildFaults never adds Valid, so when the fault set is empty FirstOrDefault returns
        // the enum's default value, and that value is compared with Valid.
        return GetBuildFaults().FirstOrDefault() == BuildFaults.Valid;
    }

    public bool HasSupport => Blueprint.supportShip != null;

    public string GetRawName() => Blueprint.bpName;

    public string BlueprintId => Blueprint.name;

    public Data.Blueprint Blueprint { get; private set; }

    public int GetCost()
    {
        return Blueprint.cost;
    }

    /// <summary>
    /// Converts a world point to a grid index. Local coordinates are centred on the ship, so half
    /// the grid size is added before the value is clamped into range and truncated. On a 6x10 grid,
    /// local (0, 0) maps to (3, 5) and local (-4, 9) maps to (0, 9).
    /// </summary>
    public IntVector2 GetCellPos(UnityEngine.Vector2 pos)
    {
        UnityEngine.Vector2 val = Transform.InverseTransformPoint(pos.x, pos.y, 0f);
        val.x += _grid.GetLength(0) / 2f;
        val.y += _grid.GetLength(1) / 2f;

        return new IntVector2
        {
            x = (int)UnityEngine.Mathf.Clamp(val.x, 0f, _grid.GetLength(0) - 1),
            y = (int)UnityEngine.Mathf.Clamp(val.y, 0f, _grid.GetLength(1) - 1)
        };
    }

    public int RequiredLevel => Blueprint.requiredLevel;

    public int HardCost => Blueprint.hardCost;

    /// <summary>
    /// Chooses among modules that are damaged but still alive, collected into the shared scratch
    /// list.
    /// </summary>
    public ShipBuilding.Modules.Module GetRandomDamagedAliveModule()
    {
        _tempModules.Clear();
        for (int i = 0; i < _modules.Count; i++)
        {
            ShipBuilding.Modules.Module m = _modules[i];
            if (m.Health < m.MaxHealth && m.Health > 0)
            {
                _tempModules.Add(m);
            }
        }
        return _tempModules.GetRandomItem();
    }

    /// <summary>
    /// Runs the search strategy over the whole grid from the start cell. FindClosestModule, and
    /// through it DealDamageAt, use the result to pick the module a hit lands on.
    /// </summary>
    public ShipCell FindRandomClosestCellWithModule(IntVector2 startPos)
    {
        return _searcher.Find(_grid, startPos.x, startPos.y);
    }

    public bool HasUndos()
    {
        return _undoList.Count > 0;
    }

    /// <summary>
    /// Inspects only real build cells. Any empty cell adds NotFull; zero power generators, guns or
    /// engines add NoPower, NoGuns or NoEngine. Scrap launchers do not count as guns, while warp
    /// engines and afterburners count as engines.
    /// </summary>
    internal System.Collections.Generic.HashSet<BuildFaults> GetBuildFaults()
    {
        _faults.Clear();
        int powerCount = 0;
        int gunCount = 0;
        int engineCount = 0;

        InvokeOnRealCells<ShipBuilding.Modules.ShipBuildCell>(cell =>
                {
                    if (cell.IsEmpty)
                    {
                        _faults.Add(BuildFaults.NotFull);
                        return;
                    }
                    ShipBuilding.Modules.Module m = cell.Module;
                    if (m.PowerGeneration > 0)
                    {
                        powerCount++;
                    }
                    switch (m)
                    {
                        case ShipBuilding.Modules.Gun _ when !(m is ShipBuilding.Modules.ScrapLauncher):
                            gunCount++;
                            break;
                        case ShipBuilding.Modules.Engine _:
                        case ShipBuilding.Modules.WarpEngine _:
                        case ShipBuilding.Modules.AfterBurner _:
                            engineCount++;
                            break;
                    }
                });

        if (powerCount == 0)
        {
            _faults.Add(BuildFaults.NoPower);
        }
        if (gunCount == 0)
        {
            _faults.Add(BuildFaults.NoGuns);
        }
        if (engineCount == 0)
        {
            _faults.Add(BuildFaults.NoEngine);
        }
        return _faults;
    }

    internal UnityEngine.Transform GetCellTransformAt(int x, int y)
    {
        return _grid[x, y].transform;
    }

    /// <summary>
    /// Gets the number of cells occupied by modules of each category.
    /// </summary>
    /// <returns>The module distribution data.</returns>
    public System.Collections.Generic.Dictionary<ModuleCategories, int> GetModuleDistributionData()
    {
        System.Collections.Generic.Dictionary<ModuleCategories, int> moduleDistribution = new System.Collections.Generic.Dictionary<ModuleCategories, int>();
        // Every category starts at 0, so the += below never meets a missing key.
        foreach (ModuleCategories category in (System.Linq.Enumerable.Cast<ModuleCategories>(System.Enum.GetValues(typeof(ModuleCategories)))))
        {
            moduleDistribution[category] = 0;
        }
        foreach (ShipBuilding.Modules.Module module in _modules)
        {
            // Counts footprint area rather than modules, so a 2x2 module adds 4 to its category.
            moduleDistribution[module.Category] += module.Size.x * module.Size.y;
        }
        return moduleDistribution;
    }

    /// <summary>
    /// The force is divided by π·d², where d is the distance from the ship's centre to the hit, but
    /// never by less than 1. At d = 2 the divisor is about 12.57, so a force of 100 becomes about
    /// 8. The push is applied separately as an impulse at the centre.
    /// </summary>
    internal void Impact(UnityEngine.Vector2 force, UnityEngine.Vector2 push, UnityEngine.Vector3 position)
    {
        float d = (Transform.position - position).magnitude;
        float area = UnityEngine.Mathf.PI * (d * d);
        area = area < 1f ? 1f : area;
        UnityEngine.Vector2 newForce = force / area;
        Rigidbody2D.AddForceAtPosition(newForce, position, UnityEngine.ForceMode2D.Force);
        Rigidbody2D.AddForce(push, UnityEngine.ForceMode2D.Impulse);
    }

    public UnityEngine.SpriteRenderer SpriteRenderer
    {
        get
        {
            return _shipGraphics.SpriteRenderer;
        }
    }

    private IntVector2 MinSize => Blueprint.GetMinSize();

    /// <summary>
    /// Each module is matched to its data by ModuleKey. A null argument clears the data on every
    /// module, and a key with no match also gets null.
    /// </summary>
    public void SetModulesData(Data.Modules.ModulesData modulesData)
    {
        _modulesData = modulesData;
        if (_modulesData == null)
        {
            foreach (ShipBuilding.Modules.Module module in _modules)
            {
                module.SetModuleData(null);
            }
            return;
        }
        foreach (ShipBuilding.Modules.Module module in _modules)
        {
            Data.Modules.ModuleData foundModuleData = _modulesData.Modules.FirstOrDefault(x => x.ModuleId == module.ModuleKey);
            module.SetModuleData(foundModuleData);
        }
    }

    /// <summary>
    /// Counts cells that have a module type and are either unmodded (modGrid 0) or have all their
    /// mod bits applied. A cell with modGrid 6 is skipped when Mods is 2 and counted when Mods is
    /// 7.
    /// </summary>
    public int GetCurrentCellsCount()
    {
        ModuleTypes[] grid = Blueprint.grid;
        int[] modGrid = Blueprint.modGrid;

        int result = 0;
        for (int i = 0; i < grid.Length; i++)
        {
            if (grid[i] > 0)
            {
                if (modGrid[i] == 0)
                {
                    ++result;
                }
                else
                {
                    if (Mods != 0 && (modGrid[i] & Mods) == modGrid[i])
                    {
                        ++result;
                    }
                }
            }
        }

        return result;
    }

    public System.Collections.Generic.List<ShipCell> GetShipCells()
    {
        System.Collections.Generic.List<ShipCell> result = new System.Collections.Generic.List<ShipCell>();
        InvokeOnRealCells<ShipCell>(cell =>
        {
            if (cell.IsReal)
            {
                result.Add(cell);
            }
        });
        return result;
    }

    /// <summary>
    /// Rebuilds the movement state machine. deviationHeight is half the sprite height, and maxTime
    /// is a random 4–6 s that scales the time limits. With maxTime 5, forward phases end after 2 s,
    /// the stop phase after 1.5 s and backward phases after 1.25 s. Each state ends when its lambda
    /// returns true.
    /// </summary>
    private void AddMovements()
    {
        float height = SpriteRenderer != null ? SpriteRenderer.bounds.size.y : 0f;
        float deviationHeight = height / 2f;
        _movementManager = new ShipMovementManager();
        float maxTime = UnityEngine.Random.Range(4f, 6f);
        _movementManager.AddState(0, 90, deviationHeight, float.MaxValue, new ForwardTurnToEnemy(null,
            d => d.relativeAngleToTarget > 90 || d.time > maxTime * 0.4f)); //move forward turning toward enemy until crosses some angle or choose some time
        _movementManager.AddState(0, 90, deviationHeight, float.MaxValue, new ForwardStrafeTurnToEnemy(null,
            d => d.relativeAngleToTarget > 90 || d.time > maxTime * 0.4f)); //move forward turning toward enemy until crosses some angle or choose some time
        _movementManager.AddState(0, 90, deviationHeight, float.MaxValue, new StopTurnToEnemy(null,
            d => d.time > maxTime * 0.3f || d.distanceToTarget < deviationHeight)); //stop and aim at the enemy
        _movementManager.AddState(0, 90, deviationHeight, float.MaxValue, new BackwardTurnToEnemy(null,
            d => d.time > maxTime * 0.25f || !d.owner.IsInRange)); //move backward while aiming at the enemy
        _movementManager.AddState(0, 90, 0, deviationHeight, new ForwardAwayFromEnemy(null,
            d => d.distanceToTarget > deviationHeight));
        _movementManager.AddState(90, 180, deviationHeight, float.MaxValue, new DriftTurnToEnemy(null,
            d => d.relativeAngleToTarget < 8f || !d.owner.IsInRange)); //Drift towards enemy while aiming
        _movementManager.AddState(90, 180, deviationHeight, float.MaxValue, new ForwardAwayFromEnemy(null,
            d => d.time > maxTime || d.relativeAngleToTarget < 15f || d.distanceToTarget > d.owner.MaxRange));
        _movementManager.AddState(90, 180, deviationHeight, float.MaxValue, new BackwardTurnToEnemy(null,
            d => d.time > maxTime * 0.25f || !d.owner.IsInRange));//move backward while aiming at the enemy
        _movementManager.AddState(90, 180, deviationHeight, float.MaxValue, new ForwardTurnToEnemy(null,
            d => d.relativeAngleToTarget < 85f || d.time > maxTime * 0.4f));//move forward turning toward enemy until crosses some angle or choose small time to choose new state
    }

    private void Awake()
    {
        // Caches the body on the ship's own GameObject before Start or StartBattle need it.
        Rigidbody2D = GetComponent<UnityEngine.Rigidbody2D>();
    }

    private void Start()
    {
        // Start computes the ranges and the movement states once; StartBattle builds the movement
        // states again for battle.
        CalculateMinMaxRanges();
        AddMovements();
    }

    /// <summary>
    /// MaxRange ends as the longest gun range, or 0 with no guns. The min value computed in the
    /// loop is not stored.
    /// </summary>
    private void CalculateMinMaxRanges()
    {
        float max = 0;
        float min = 50;
        foreach (ShipBuilding.Modules.Module m in _modules)
        {
            if (m is ShipBuilding.Modules.Gun)
            {
                float cur = (m as ShipBuilding.Modules.Gun).Range;
                if (cur > max)
                {
                    max = cur;
                }
                if (cur < min)
                {
                    min = cur;
                }
            }
        }
        MaxRange = max;
    }

    /// <summary>
    /// Mean gun range, or 0 with no guns. Warp uses it to decide whether to pick a random distance.
    /// </summary>
    private float CalculateAverageRange()
    {
        if (_guns.Count == 0)
        {
            return 0f;
        }
        return _guns.Sum(gun => gun.Range) / _guns.Count;
    }
    /// <summary>
    /// Order matters here. Layers and module setup come first, physics sums module masses, and warp
    /// timing uses slot totals that LoadModules recorded.
    /// </summary>
    public void StartBattle(int side, Battle.BattleType battleType)
    {
        // Scales the offline effect with grid height, reaching 1 at a height of 10.
        float offlineEffectScale = GridSize.y / 10f;
        m_offlineEffect.transform.localScale = new UnityEngine.Vector3(offlineEffectScale, offlineEffectScale, offlineEffectScale);
        int totalWarpPower = 0;
        foreach (ShipBuilding.Modules.WarpEngine m in _warpEngines)
        {
            totalWarpPower += m.WarpPower;
        }
        // Time to the first warp is 5 s plus slots per point of warp power, plus a random 0–2 s.
        // For example, 40 slots with warp power 10 give 9 to 11 s. Without warp engines,
        // UpdateWarp never reads this value.
        _timeToWarp = 5f + (float)_totalModuleSlotCount / totalWarpPower;
        _timeToWarp += UnityEngine.Random.Range(0f, 2f);
        _battleStarted = true;
        Side = side;
        // The layer index equals the side, and the mask has only that bit set; side 3 gives 8.
        LayerMask = (int)UnityEngine.Mathf.Pow(2f, Side);
        gameObject.layer = Side;
        float companyRatingBonus = 1;
        // The league bonus applies only to the friendly side and only outside Class battles.
        // Leagues are scanned from the last one, and the first whose minimum rating the player
        // reaches adds its bonus once.
        if (battleType != Battle.BattleType.Class && Side == BattleManager.FriendSide)
        {
            var leagues = global::Data.CustomScriptableObject<Settings>.Instance.LeagueConfig.Leagues;
            for (var i = leagues.Count - 1; i >= 0; --i)
            {
                var league = leagues[i];
                if (league.MinRating <= Singleton<Data.PlayerData>.Instance.Rating)
                {
                    companyRatingBonus += league.DamageAndHealthBonus;
                    break;
                }
            }
        }
        // Every cell, real or not, moves to the side's layer. Each module receives the bonus
        // multiplier, the enemy list and the side.
        foreach (ShipCell cell in _grid)
        {
            ShipBuilding.Modules.Module module = cell.Module;
            cell.gameObject.layer = side;
            if (module != null)
            {
                module.HpAndDamageMultiplier = companyRatingBonus;
                module.StartBattle(_enemies);
                module.SetSide(Side);
            }
        }
        SetupBattlePhysics();
        AddMovements();
        SetupBattleColliders();
        SetupWarpEffect();
    }
    private void SetupWarpEffect()
    {
        // The warp effect is active only when there are warp engines. It is sized to the
        // blueprint's minimum size and reset.
        m_warpEffect.gameObject.SetActive(_warpEngines.Count > 0);
        m_warpEffect.SetSize(MinSize);
        m_warpEffect.Kill();
    }

    private void SetupBattlePhysics()
    {
        // Mass starts at 1 and adds every module's mass. Engine power scales with mass, so it is
        // computed after this, and the caps are computed after engine power.
        _mass += _modules.Sum(m => m.Mass);
        CalculateEnginePower();
        CalculateVelocityCaps();
        _mass *= 1f;
        Rigidbody2D.mass = _mass;
    }

    private void SetupBattleColliders()
    {
        _collisionPoints = Blueprint.BuildCollisionPointList();
        for (int i = 0; i < _collisionPoints.Count; i++)
        {
            // Shifts the points by half the blueprint size into ship-centred coordinates, matching
            // the cell layout that LoadCells builds.
            _collisionPoints[i] -= new UnityEngine.Vector2(Blueprint.width * 0.5f, Blueprint.height * 0.5f);
        }
        // The rotation is zeroed while the points are assigned and restored afterwards. Because
        // the collider is a trigger, it reports overlaps without physical contact.
        UnityEngine.PolygonCollider2D collider = gameObject.AddComponent<UnityEngine.PolygonCollider2D>();
        UnityEngine.Quaternion rotation = transform.rotation;
        Transform.rotation = UnityEngine.Quaternion.identity;
        collider.points = _collisionPoints.ToArray();
        collider.isTrigger = true;
        Transform.rotation = rotation;
    }

    private void CalculatePowerUsage()
    {
        // Rebuilds both totals from _modules, replacing whatever the running totals held.
        PowerUse = 0;
        PowerGain = 0;
        foreach (ShipBuilding.Modules.Module m in _modules)
        {
            PowerGain += m.PowerGeneration;
            PowerUse += m.PowerUsage;
        }
    }

    /// <summary>
    /// Each afterburner receives the unsigned angle to the enemy and decides for itself whether to
    /// fire. Every damage method calls this first.
    /// </summary>
    private void TryToStartBurners()
    {
        float angle = UnityEngine.Mathf.Abs(_relativeAngleToEnemy);
        for (int i = 0; i < _afterBurners.Count; i++)
        {
            _afterBurners[i].TryToActivate(angle);
        }
    }

    /// <summary>
    /// Boosts stack additively: two boosts with a movement bonus of 0.5 each give a movement factor
    /// of 2.
    /// </summary>
    public void AddBurnerBoost(float movementBonus, float turnBonus, float duration)
    {
        Audio.AudioManager.Instance.Play(Audio.Channel.SoundEffectsGeneric, m_afterBurnerAudioClip);
        _speedBoosts.Add(new Ship.TemporaryBoostData
        {
            movementBonus = movementBonus,
            turnBonus = turnBonus,
            duration = duration
        });
    }
    
    /// <summary>
    /// Called from FixedUpdate, so it uses fixedDeltaTime. Iterating backwards keeps indices valid
    /// while entries are removed.
    /// </summary>
    private void UpdateSpeedBoosts()
    {
        for (int i = _speedBoosts.Count - 1; i >= 0; i--)
        {
            // This in-place decrement works because TemporaryBoostData is a class: the list holds
            // references, so the stored entry changes.
            _speedBoosts[i].duration -= UnityEngine.Time.fixedDeltaTime;
            if (_speedBoosts[i].duration <= 0)
            {
                _speedBoosts.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Hits a square, not a circle: radius 1 around (4, 4) covers x and y from 3 to 5, clipped to
    /// the grid. Each cell holding a live module deals dmg to it, so a module with several cells in
    /// the square is hit once per cell. Shields are not consulted.
    /// </summary>
    public void DealAoeDamageAt(float dmg, IntVector2 pos, int radius)
    {
        TryToStartBurners();
        Audio.AudioManager.Instance.Play(Audio.Channel.SoundEffectsImpact, m_impactSounds);
        int gridStartX = UnityEngine.Mathf.Max(pos.x - radius, 0);
        int gridStartY = UnityEngine.Mathf.Max(pos.y - radius, 0);
        int gridEndX = UnityEngine.Mathf.Min(pos.x + radius, _grid.GetLength(0) - 1);
        int gridEndY = UnityEngine.Mathf.Min(pos.y + radius, _grid.GetLength(1) - 1);

        for (int x = gridStartX; x <= gridEndX; x++)
        {
            for (int y = gridStartY; y <= gridEndY; y++)
            {
                ShipBuilding.Modules.Module m = _grid[x, y].Module;
                if (m != null && m.Health > 0)
                {
                    m.TakeDamage(dmg);
                    FlashModuleCell(m);
                }
            }
        }
    }

    /// <summary>
    /// Appends cells holding live modules inside a circle and does not clear result first. The
    /// distance test is strict, so radius 1 yields only the centre cell, while radius 1.5 (square
    /// 2.25) adds all eight neighbours, whose square distances are 1 or 2.
    /// </summary>
    public void GetCellsInAreaNonAlloc(System.Collections.Generic.List<ShipCell> result, IntVector2 pos, float radius, bool excludeStart = false)
    {
        int gridStartX = UnityEngine.Mathf.FloorToInt(UnityEngine.Mathf.Max(pos.x - radius, 0));
        int gridStartY = UnityEngine.Mathf.FloorToInt(UnityEngine.Mathf.Max(pos.y - radius, 0));
        int gridEndX = UnityEngine.Mathf.FloorToInt(UnityEngine.Mathf.Min(pos.x + radius, _grid.GetLength(0) - 1));
        int gridEndY = UnityEngine.Mathf.FloorToInt(UnityEngine.Mathf.Min(pos.y + radius, _grid.GetLength(1) - 1));
        float sqrRadius = radius * radius;

        for (int x = gridStartX; x <= gridEndX; x++)
        {
            for (int y = gridStartY; y <= gridEndY; y++)
            {
                if (excludeStart && (x == pos.x && y == pos.y))
                {
                    continue;
                }
                if ((pos - new IntVector2(x, y)).sqrMagnitude >= sqrRadius)
                {
                    continue;
                }
                ShipBuilding.Modules.Module m = _grid[x, y].Module;
                if (m != null && m.Health > 0)
                {
                    result.Add(_grid[x, y]);
                }
            }
        }
    }

    /// <summary>
    /// Walks the grid cells on the segment between two grid points with a Bresenham-style integer
    /// line. It returns the module in each visited cell, in order, and skips cells without a
    /// module.
    /// </summary>
    public System.Collections.Generic.List<ShipBuilding.Modules.Module> GetModulesOnLine(UnityEngine.Vector2 start, UnityEngine.Vector2 end)
    {
        System.Collections.Generic.List<ShipBuilding.Modules.Module> results = new System.Collections.Generic.List<ShipBuilding.Modules.Module>();

        ShipBuilding.Modules.Module m = _grid[UnityEngine.Mathf.FloorToInt(start.x), UnityEngine.Mathf.FloorToInt(start.y)].Module;
        if (m != null)
        {
            results.Add(m);
        }

        // A steep line is walked along y by swapping the axes, so each step advances one cell
        // along the longer axis and no cell is skipped.
        bool steep = UnityEngine.Mathf.Abs(end.y - start.y) > UnityEngine.Mathf.Abs(end.x - start.x);
        if (steep)
        {
            Utils.MathUtil.Swap(ref start.x, ref start.y);
            Utils.MathUtil.Swap(ref end.x, ref end.y);
        }
        // The endpoints are ordered so that x increases along the loop; ystep then carries the
        // direction on the other axis.
        if (start.x > end.x)
        {
            Utils.MathUtil.Swap(ref start.x, ref end.x);
            Utils.MathUtil.Swap(ref start.y, ref end.y);
        }
        else if ((int)start.x < (int)end.x)
        {
            // Without the swap the loop visits the start cell itself.
            results.Clear();
        }

        float dx = end.x - start.x;
        float dy = System.Math.Abs(end.y - start.y);

        // The error term starts at half the run and drops by the rise on each step. When it goes
        // negative, the minor axis moves one cell and the run is added back.
        float error = dx / 2;
        int ystep = (start.y < end.y) ? 1 : -1;
        int yy = (int)start.y;

        int endX = (int)end.x;

        // The end cell is excluded by the strict bound, and the start cell added before the loop is
        // dropped when the loop visits it. A module spanning several cells on the line is listed once per cell.
        for (int x = (int)start.x; x < endX; x++)
        {
            if (steep)
            {
                // For steep lines the axes were swapped earlier, so the indices are swapped back
                // here.
                m = _grid[yy, x].Module;
                if (m != null)
                {
                    results.Add(m);
                }
            }
            else
            {
                m = _grid[x, yy].Module;
                if (m != null)
                {
                    results.Add(m);
                }
            }
            error -= dy;
            if (error < 0)
            {
                yy += ystep;
                error += dx;
            }
        }

        return results;
    }

    private ShipBuilding.Modules.Module FindClosestModule(IntVector2 pos)
    {
        // Returns null when the search finds no cell.
        ShipCell closestCell = FindRandomClosestCellWithModule(pos);
        return closestCell == null ? null : closestCell.Module;
    }

    /// <summary>
    /// Precondition: the cell at pos must hold a module, and that module takes the full damage.
    /// Other cells within radius then take reduced damage unless a live, enabled shield covers
    /// them.
    /// </summary>
    public void DealExplosionDamage(float damage, IntVector2 pos, float radius,
        float sameModuleDamageMultiplier)
    {
        TryToStartBurners();
        _damageReceivedTimer = m_healthAlphaFadeDelay;
        var mainModule = _grid[pos.x, pos.y].Module;
        mainModule.TakeDamage(damage);
        FlashModuleCell(mainModule);
        // Damage passed outward is the full damage minus the main module's armour: 50 damage
        // against armour 10 sends 40 to the neighbours.
        float dmg = damage - mainModule.Armor;
        _tempCells.Clear();
        GetCellsInAreaNonAlloc(_tempCells, pos, radius, true);
        if (_tempCells.Count <= 0)
        {
            return;
        }
        _tempDamagedModules.Clear();
        for (int i = 0; i < _tempCells.Count; i++)
        {
            ShipCell currentCell = _tempCells[i];
            if (currentCell == null)
            {
                continue;
            }
            // The first covering shield takes the full, unreduced damage for this cell, and the
            // cell is skipped. Several covered cells therefore hit the same shield several times.
            bool shieldedDamage = false;
            for (int j = 0; j < _shields.Count; j++)
            {
                ShipBuilding.Modules.ShieldModule shieldModule = _shields[j];
                var shield = shieldModule.Shield;
                if (!shieldModule.IsEnabled || shield == null || shield.Health <= 0 || !shield.gameObject.activeSelf)
                {
                    continue;
                }
                // A shield covers a cell when the squared grid distance from the shield module's
                // cell is below SqrRadius.
                var radiusDif = currentCell.GridPosition - shieldModule.Cell.GridPosition;
                if (radiusDif.sqrMagnitude >= shieldModule.SqrRadius)
                {
                    continue;
                }
                shieldModule.Shield.FlashPosition(currentCell.transform.position);
                shieldModule.Shield.TakeDamage(damage, false, 0, false, true);
                shieldedDamage = true;
                break;
            }
            if (shieldedDamage)
            {
                continue;
            }
            ShipBuilding.Modules.Module m = currentCell.Module;
            // The main module was already hit above, so its other cells are skipped.
            if (m == null || m == mainModule)
            {
                continue;
            }
            // Each extra cell of a module already hit this explosion multiplies dmg by the
            // multiplier. The reduction applies to that cell only. With a multiplier
            // of 0.5, a 2x1 module takes dmg and then dmg/2.
            float cellDmg = dmg;
            if (!_tempDamagedModules.Add(m))
            {
                cellDmg *= sameModuleDamageMultiplier;
            }
            FlashModuleCell(m);
            m.TakeDamage(cellDmg); //Decrease damage for multiple cell collision.
        }
    }

    public ShipCell GetCell(IntVector2 pos)
    {
        return _grid[pos.x, pos.y];
    }

    /// <summary>
    /// When distance is at most 0.1, a ray is cast back along the shot from 1.1 grid heights out.
    /// The first hit on this Ship becomes the hit point. The point is then converted and clamped as
    /// in the other GetCellPos.
    /// </summary>
    public IntVector2 GetCellPos(UnityEngine.Vector3 shootDirection, UnityEngine.Vector2 hitPosition, float distance)
    {
        IntVector2 result;
        UnityEngine.Vector2 hitPosCopy = hitPosition;
        if (distance <= 0.1f)
        {
            float dist = _grid.GetLength(1) * 1.1f;
            int hitCount = UnityEngine.Physics2D.RaycastNonAlloc(Transform.position + shootDirection * dist,
                                                        -shootDirection, _raycastResults, dist,
                                                        LayerMask);
            for (int i = 0; i < hitCount; i++)
            {
                UnityEngine.RaycastHit2D info = _raycastResults[i];
                if (info.collider != null && info.collider.GetComponent<Ship>() == this)
                {
                    hitPosCopy = info.point;
                    break;
                }
            }
        }
        UnityEngine.Vector2 val = Transform.InverseTransformPoint(hitPosCopy.x, hitPosCopy.y, 0f);
        val.x += _grid.GetLength(0) * 0.5f;
        val.y += _grid.GetLength(1) * 0.5f;
        result.x = (int)UnityEngine.Mathf.Clamp(val.x, 0f, _grid.GetLength(0) - 1);
        result.y = (int)UnityEngine.Mathf.Clamp(val.y, 0f, _grid.GetLength(1) - 1);

        return result;
    }

    /// <summary>
    /// Non-laser hits play the impact sound and check shields first. The first enabled shield in
    /// range that is active and has health left absorbs the hit and ends the method. Lasers skip
    /// this step. Otherwise the hit goes to a module from the closest-cell search; if none is
    /// found, nothing is damaged.
    /// </summary>
    public void DealDamageAt(float dmg, IntVector2 pos, bool armorFromDPS = false, float dps = 0, bool isLaser = false)
    {
        TryToStartBurners();
        if (!isLaser)
        {
            Audio.AudioManager.Instance.Play(Audio.Channel.SoundEffectsImpact, m_impactSounds);
            for (int i = 0; i < _shields.Count; i++)
            {
                ShipBuilding.Modules.ShieldModule sm = _shields[i];
                float radius = sm.ShieldRadius;
                if (UnityEngine.Vector2.Distance(pos.ToVector2(), sm.Cell.GridPosition.ToVector2()) < radius && sm.IsEnabled)
                {
                    EnergyShield shield = sm.Shield;
                    if (shield != null && shield.gameObject.activeSelf && shield.Health > 0)
                    {
                        shield.FlashPosition(Transform.TransformPoint(pos.x, pos.y, 0f));
                        shield.TakeDamage(dmg, armorFromDPS, dps);
                        return;
                    }
                }
            }
        }
        ShipBuilding.Modules.Module module = FindClosestModule(pos);
        if (module != null)
        {
            _damageReceivedTimer = m_healthAlphaFadeDelay;
            FlashModuleCell(module);
            module.TakeDamage(dmg, armorFromDPS, dps, isLaser);
        }
    }

    /// <summary>
    /// Hits a known module directly, bypassing shields and the closest-cell search. A null or
    /// destroyed module is skipped, but afterburners are still tried.
    /// </summary>
    public void DealDamageToModule(ShipBuilding.Modules.Module m, float dmg, bool armorFromDPS = false, float dps = 0, bool isLaser = false)
    {
        TryToStartBurners();
        if (m)
        {
            Audio.AudioManager.Instance.Play(Audio.Channel.SoundEffectsImpact, m_impactSounds);
            _damageReceivedTimer = m_healthAlphaFadeDelay;
            FlashModuleCell(m);
            m.TakeDamage(dmg, armorFromDPS, dps, isLaser);
        }
    }

    /// <summary>
    /// Walks the module's footprint from its origin cell. Indices outside the grid are skipped, and
    /// only battle cells flash.
    /// </summary>
    private void FlashModuleCell(ShipBuilding.Modules.Module module)
    {
        IntVector2 pos = module.Cell.GridPosition;
        IntVector2 size = module.Size;
        for (int i = pos.x; i < pos.x + size.x; i++)
        {
            for (int j = pos.y; j < pos.y + size.y; j++)
            {
                if (CheckBounds(i, j))
                {
                    if (_grid[i, j] is ShipBuilding.ShipBattleCell b)
                    {
                        b.FlashDamage();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the offline flag on every battle cell under the module's footprint.
    /// </summary>
    public void SetModulePowered(ShipBuilding.Modules.Module module, bool isOffline)
    {
        IntVector2 pos = module.Cell.GridPosition;
        IntVector2 size = module.Size;
        for (int i = pos.x; i < pos.x + size.x; i++)
        {
            for (int j = pos.y; j < pos.y + size.y; j++)
            {
                if (CheckBounds(i, j))
                {
                    if (_grid[i, j] is ShipBuilding.ShipBattleCell b)
                    {
                        b.isOffline = isOffline;
                    }
                }
            }
        }
    }

    private bool CheckBounds(int x, int y)
    {
        // Indexes are zero-based, so valid x values run from 0 to width - 1.
        return x >= 0 && x < _grid.GetLength(0) && y >= 0 && y < _grid.GetLength(1);
    }

    public void SetEnemies(System.Collections.Generic.List<Ship> e)
    {
        _enemies = e;
    }

    /// <summary>
    /// Mods only gain bits here. Cell flags and the graphic mask are then redrawn.
    /// </summary>
    public void ApplyMod(int modMask)
    {
        Mods |= modMask;
        UpdateModGrid();
        UpdateModVisibility();
    }

    /// <summary>
    /// Previewing sets every bit in the preview mask, so all mod cells show. Support ships also
    /// move their canvas, using all bits while previewing and the applied mods otherwise; this
    /// requires the canvas to exist.
    /// </summary>
    public void SetPreviewMods(bool previewModCells, int highlightMask = -1)
    {
        _modPreviewMask = previewModCells ? -1 : 0;
        _modHighlightMask = highlightMask;
        UpdateModGrid();
        UpdateModVisibility();

        if (IsSupport)
        {
            UpdateSupportCanvasPosition(previewModCells ? -1 : Mods);
        }
    }

    private void UpdateModVisibility()
    {
        _shipGraphics.SetModMask(Mods | _modHighlightMask);
    }

    private void UpdateModGrid()
    {
        // Unlike UpdateGrid, special cells are always marked here, using the difference from the
        // parent blueprint.
        var diff = global::Data.CustomScriptableObject<Data.BlueprintDatabase>.Instance.GetParentDiff(Blueprint);
        InvokeOnAllCells<ShipBuilding.Modules.ShipBuildCell>(cell =>
        {
            var cellIndex = cell.GridPosition;
            // Blueprint arrays are row-major starting at y = 0: cell (2, 3) on a width of 5 is
            // index 17.
            int modGridIndex = cellIndex.x + cellIndex.y * Blueprint.width;
            int cellMod = Blueprint.modGrid[modGridIndex];
            bool modded = Mods.HasFlag(cellMod);
            bool modPreview = (cellMod != 0) && _modPreviewMask.HasFlag(cellMod);
            bool isModHighlighted = (cellMod != 0) && _modHighlightMask.HasFlag(cellMod);
            cell.ToggleHighlight(isModHighlighted);
            // Dimming applies only to previewed cells whose mod is not applied; highlighted cells
            // are never dimmed.
            cell.ToggleDim(modPreview && !modded && !isModHighlighted);
            var isSpecial = diff[cellIndex.x, cellIndex.y];
            // A cell keeps its module type when its mod is applied or previewed; otherwise it
            // becomes None.
            cell.SetModuleFlags(modded || modPreview ? Blueprint.grid[modGridIndex] : ModuleTypes.None, isSpecial);
        });
    }

    /// <summary>
    /// Resets every cell's flags straight from the blueprint grid, ignoring mods. Special cells are
    /// marked only when showSpecial is set.
    /// </summary>
    private void UpdateGrid(bool showSpecial)
    {
        bool[,] diff = null;
        if (showSpecial)
        {
            diff = global::Data.CustomScriptableObject<Data.BlueprintDatabase>.Instance.GetParentDiff(Blueprint);
        }

        ModuleTypes[] grid = Blueprint.grid;
        InvokeOnAllCells<ShipBuilding.Modules.ShipBuildCell>(cell =>
                {
                    var cellIndex = cell.GridPosition;
                    int modGridIndex = cellIndex.x + cellIndex.y * Blueprint.width;
                    bool isSpecial = showSpecial && diff[cellIndex.x, cellIndex.y];
                    cell.SetModuleFlags(grid[modGridIndex], isSpecial);
                });
    }

    public void RenameShip(bool isMain, int supportNumber = 0)
    {
    }

    public UnityEngine.Transform GetCellContainer()
    {
        return m_cellContainer;
    }

    public void SetData(ShipData data)
    {
        Data = data;
    }

    public void HighlightEmptyCells()
    {
        InvokeOnRealCells<ShipBuilding.Modules.ShipBuildCell>(cell => cell.HighlightEmpty());
    }

    /// <summary>
    /// During the first-build tutorial, returns the first real empty cell that matches the current
    /// step's target position. The scan goes column by column, bottom to top. Returns null outside
    /// that tutorial or before cells load.
    /// </summary>
    public ShipCell GetFirstTutorialPlacement()
    {
        FlowData data = FirstTimeFlow.Instance.data;
        if (!data.isFirstShipBuild || _grid == null)
        {
            return null;
        }

        for (int x = 0; x < Blueprint.width; x++)
        {
            for (int y = 0; y < Blueprint.height; y++)
            {
                ShipCell cell = _grid[x, y];
                if (cell.IsReal && cell.IsEmpty)
                {
                    switch (data.shipBuildIndex)
                    {
                        case 0:
                        case 1:
                            if (x == 1 && (y == 2 || y == 3))
                            {
                                return cell;
                            }
                            break;
                        case 2:
                            if (x == 1 && y == 1)
                            {
                                return cell;
                            }
                            break;
                        case 3:
                            if (x == 1 && y == 0)
                            {
                                return cell;
                            }
                            break;
                        case 4:
                            if ((x == 0 || x == 2) && y == 1 || (x == 1 && y == 4))
                            {
                                return cell;
                            }
                            break;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The footprint must fit inside the grid and every cell must allow the module type; otherwise
    /// the result is Invalid. Occupied cells are only noted, so a compatible occupied spot returns
    /// BlockedByOthers. Tutorial builds limit targets by step; outside them the result is
    /// BlockedByOthers or Valid.
    /// </summary>
    public ModulePlacement CanPlace(int x, int y, int sizeX, int sizeY, ShipBuilding.Modules.Module m)
    {
        ModuleTypes type = m.ModuleType;
        if (x < 0 || x + sizeX > _grid.GetLength(0) || y < 0 || y + sizeY > _grid.GetLength(1))
        {
            return ModulePlacement.Invalid;
        }

        bool blockedByOthers = false;
        for (int i = x; i < x + sizeX; i++)
        {
            for (int j = y; j < y + sizeY; j++)
            {
                if (!_grid[i, j].IsEmpty)
                {
                    blockedByOthers = true;
                }
                if (!_grid[i, j].HasModuleFlag(type))
                {
                    return ModulePlacement.Invalid;
                }
            }
        }

        FlowData data = FirstTimeFlow.Instance.data;
        if (data.isFirstShipBuild)
        {
            switch (data.shipBuildIndex)
            {
                case 0:
                case 1:
                    if (x == 1 && y == 2 || x == 1 && y == 3)
                    {
                        if (blockedByOthers)
                        {
                            return ModulePlacement.Invalid;
                        }
                        return ModulePlacement.Valid;
                    }
                    break;
                case 2:
                    if (x == 1 && y == 1 && m.name == "Reactor1x1")
                    {
                        return ModulePlacement.Valid;
                    }
                    break;
                case 3:
                    if (x == 1 && y == 0)
                    {
                        return ModulePlacement.Valid;
                    }
                    break;
            }
            // From step 4 on, only (0, 1), (2, 1) and (1, 4) are accepted, and only when free.
            if (data.shipBuildIndex >= 4)
            {
                if (x == 0 && y == 1 || x == 2 && y == 1 || x == 1 && y == 4)
                {
                    if (blockedByOthers)
                    {
                        return ModulePlacement.Invalid;
                    }
                    return ModulePlacement.Valid;
                }
            }
            return ModulePlacement.Invalid;
        }
        else
        {
            // The second-build tutorial accepts only (1, 2), reporting it as BlockedByOthers;
            // every other spot is Invalid.
            if (data.isSecondShipBuild)
            {
                if (x == 1 && y == 2)
                {
                    return ModulePlacement.BlockedByOthers;
                }
                return ModulePlacement.Invalid;
            }
        }
        if (blockedByOthers)
        {
            return ModulePlacement.BlockedByOthers;
        }
        return ModulePlacement.Valid;
    }

    /// <summary>
    /// Power and list entries are removed only if the module is registered, but its cells are
    /// cleared either way. The GameObject is destroyed only when destroyModule is set.
    /// </summary>
    public void RemoveModule(ShipBuilding.Modules.Module module, bool destroyModule = false)
    {
        if (_modules.IndexOf(module) != -1)
        {
            RemoveModulePower(module);
            _modules.Remove(module);
            _guns.Remove(module as ShipBuilding.Modules.Gun);
            _engines.Remove(module as ShipBuilding.Modules.Engine);
            _shields.Remove(module as ShipBuilding.Modules.ShieldModule);
            _warpEngines.Remove(module as ShipBuilding.Modules.WarpEngine);
            _afterBurners.Remove(module as ShipBuilding.Modules.AfterBurner);
        }
        for (int i = 0; i < Blueprint.width; i++)
        {
            for (int j = 0; j < Blueprint.height; j++)
            {
                ShipCell cell = _grid[i, j];
                if (cell.Module == module)
                {
                    cell.Clear();
                }

            }
        }
        if (destroyModule && module != null)
        {
            Destroy(module.gameObject);
        }
    }

    /// <summary>
    /// Every module found in the rectangle is removed and destroyed. A multi-cell module is found
    /// only once, because RemoveModule clears all its cells. The rectangle must lie inside the
    /// grid.
    /// </summary>
    public void DestroyModulesInRect(int x, int y, int sizeX, int sizeY)
    {
        for (int i = x; i < x + sizeX; i++)
        {
            for (int j = y; j < y + sizeY; j++)
            {
                ShipBuilding.Modules.Module m = _grid[i, j].Module;
                if (m != null)
                {
                    RemoveModule(m, true);
                }
            }
        }
    }

    /// <summary>
    /// The tutorial step advances before the module is placed, so each step's allowed modules and
    /// dialog change right after the drop. From step 5 on, three more placements complete the first
    /// build.
    /// </summary>
    public void PlaceModuleManual(int x, int y, ShipBuilding.Modules.Module m)
    {
        FlowData data = FirstTimeFlow.Instance.data;
        bool spawnTap = false;

        TrackerManager.Instance.SendTutorialSlotFilled(x, y);
        if (data.isFirstShipBuild)
        {
            data.shipBuildIndex++;
            switch (data.shipBuildIndex)
            {
                case 1:
                    data.canUseModules = new string[]
                    {
                        "Ballistic1x1"
                    };
                    break;
                case 2:
                    data.canUseModules = new string[]
                    {
                        "Reactor1x1"
                    };
                    data.helpModuleDrag = new string[]
                    {
                        "Reactor1x1"
                    };
                    FirstTimeFlow.Instance.ShowDialog();
                    break;
                case 3:
                    data.canUseModules = new string[]
                    {
                        "Engine1x1"
                    };
                    data.helpModuleDrag = new string[]
                    {
                        "Engine1x1"
                    };
                    FirstTimeFlow.Instance.ShowDialog();
                    break;
                case 4:
                    data.canUseModules = new string[]
                    {
                        "Armor1x1"
                    };
                    data.helpModuleDrag = new string[]
                    {
                        "Armor1x1"
                    };
                    FirstTimeFlow.Instance.ShowDialog();
                    break;
                case 5:
                    spawnTap = true;
                    FirstTimeFlow.Instance.ForcedTap = true;
                    break;
                case 6:
                    NonPersistentSingleton<HelpModuleDrag>.Instance.EndScalingSequence();
                    FirstTimeFlow.Instance.HideDialog();
                    FirstTimeFlow.Instance.ForcedTap = false;
                    break;
            }
            if (data.shipBuildIndex >= 5)
            {
                data.modulesPlaced++;
                if (data.modulesPlaced == 3)
                {
                    UI.ShipyardUI.Instance.ShowBuildAccept();
                    data.canUseModules = new string[0];
                    data.OnShipModifyComplete();
                }
            }
        }
        else if (data.isSecondShipBuild)
        {
            UI.ShipyardUI.Instance.ShowBuildAccept();
            data.canUseModules = new string[0];
            data.OnShipModifyComplete();
            data.isSecondShipBuild = false;
        }
        PlaceModule(x, y, m, false);
        if (m.PowerGeneration > 0)
        {
            // The particle count is power / 10, rounded up by the loop bound: 25 power gives 2.5,
            // so i = 0, 1 and 2 spawn three particles.
            float count = m.PowerGeneration / 10;
            for (int i = 0; i < count; i++)
            {
                SpawnUIPowerParticle(m);
            }
        }
        m.Bounce();
        Audio.AudioManager.Instance.PlayModulePlaceSound();

        // In the third build, battle readiness completes the modify step, and a grid with every
        // real cell filled shows the accept button and ends that build.
        if (data.isThirdShipBuild)
        {
            if (IsBattleReady())
            {
                data.OnShipModifyComplete();
            }
            if (isValid)
            {
                UI.ShipyardUI.Instance.ShowBuildAccept();
                data.isThirdShipBuild = false;
            }
        }
        if (spawnTap)
        {
            FirstTimeFlow.Instance.ShowTapHint();
        }
    }

    /// <summary>
    /// The origin cell (x, y) is the footprint's bottom-left cell. It becomes the module's main
    /// cell, and the module is registered in _modules and in the first matching typed list; other
    /// cells only reference it. A zero size throws, and any exception is logged instead of being
    /// passed to the caller.
    /// </summary>
    public void PlaceModule(int x, int y, ShipBuilding.Modules.Module m, bool instant = true)
    {
        try
        {
            IntVector2 size = m.GetSize();
            if (size.x == 0 && size.y == 0)
            {
                throw new UnityEngine.UnityException("Module size is zero!");
            }
            for (int i = x; i < x + size.x; i++)
            {
                for (int j = y; j < y + size.y; j++)
                {
                    if (i == x && j == y)
                    {
                        _grid[i, j].SetModule(m, true, instant);
                        _modules.Add(m);
                        switch (m)
                        {
                            case ShipBuilding.Modules.Gun gun:
                                _guns.Add(gun);
                                break;
                            case ShipBuilding.Modules.Engine engine:
                                _engines.Add(engine);
                                break;
                            case ShipBuilding.Modules.ShieldModule shield:
                                _shields.Add(shield);
                                break;
                            case ShipBuilding.Modules.WarpEngine warp:
                                _warpEngines.Add(warp);
                                break;
                            case ShipBuilding.Modules.AfterBurner afterBurner:
                                _afterBurners.Add(afterBurner);
                                break;
                        }
                    }
                    else
                    {
                        _grid[i, j].SetModule(m, false, instant);
                    }
                }
            }
            // After a placement that leaves no guns the flag is set, so ModuleDestroyed sends no
            // GunsDestroyed report for that ship.
            _gunFailureReported = _guns.Count == 0;
            m.SetColor(UnityEngine.Color.white);
            UnityEngine.Vector2 sizeVector = m.GetSizeVector();
            // Moves the module from the origin cell's centre to the centre of its footprint; a 2x3
            // module shifts by (0.5, 1).
            sizeVector.x = (sizeVector.x - 1) / 2f;
            sizeVector.y = (sizeVector.y - 1) / 2f;
            m.Transform.position = _grid[x, y].Transform.position + (UnityEngine.Vector3)sizeVector + new UnityEngine.Vector3(0, 0, MODULE_DEPTH);
            // Modules in the right half face the other way. A width of 5 gives 5 / 2 = 2 under
            // integer division, so any x of 2 or more is flipped.
            m.Flip(x >= Blueprint.width / 2 ? -1 : 1);
            m.OnModulePlaced(!instant);
            Data.Modules.ModuleData newModuleData = _modulesData?.Modules?.FirstOrDefault(md => md.ModuleId == m.ModuleKey);
            m.SetModuleData(newModuleData);
            AddModulePower(m);
        }
        catch (System.Exception ex)
        {
            DebugWrapper.LogWarning($"Module placement error {ex.Message}");
        }
    }

    private void SpawnUIPowerParticle(ShipBuilding.Modules.Module m)
    {
        UnityEngine.GameObject particle = Instantiate<UnityEngine.GameObject>(m_uiPowerParticle);
        particle.transform.position = m.Transform.position + new UnityEngine.Vector3(0, 0, -10);
    }

    /// <summary>
    /// A snapshot is taken only when the list is empty or the entry at the current index differs.
    /// The empty check comes first, so index -1 is never read.
    /// </summary>
    public void AddCurrentToUndo()
    {
        ShipData data = GetShipSaveData();
        if (_undoList.Count == 0 || _undoList[_undoIndex] != data)
        {
            _undoList[GetNextUndoIndex(true)] = GetShipSaveData();
            EventManager.Send(new Events.UndoListForShipChangedEvent());
        }
    }

    /// <summary>
    /// Steps forward around a ring of indices 0 to 4. With andChange, the index moves and the list
    /// grows by a null slot when needed, which the caller then fills.
    /// </summary>
    private int GetNextUndoIndex(bool andChange)
    {
        int undoIndex = _undoIndex + 1;
        if (undoIndex > 4)
        {
            undoIndex = 0;
        }
        if (andChange)
        {
            _undoIndex = undoIndex;
            if (_undoList.Count - 1 < _undoIndex)
            {
                _undoList.Add(null);
            }
        }
        return undoIndex;
    }

    /// <summary>
    /// Steps back one place, wrapping from 0 to the list's last index.
    /// </summary>
    private int GetPreviousUndoIndex(bool andChange)
    {
        int undoIndex = _undoIndex - 1;
        if (undoIndex < 0)
        {
            undoIndex = _undoList.Count - 1;
        }
        if (andChange)
        {
            _undoIndex = undoIndex;
        }
        return undoIndex;
    }

    /// <summary>
    /// Restores the newest snapshot and removes it, then steps the index back. With [A, B] at index
    /// 1, it restores B and leaves [A] at index 0. Passing false to ReloadModules keeps the rest of
    /// the ring.
    /// </summary>
    public void Undo()
    {
        if (_undoList.Count > 0)
        {
            int undoIndex = _undoIndex;
            ShipData shipData = _undoList[undoIndex];
            if (_undoList.Count > 0)
            {
                _undoList.RemoveAt(undoIndex);
            }
            GetPreviousUndoIndex(true);
            ReloadModules(shipData, false);
            EventManager.Send(new Events.UndoListForShipChangedEvent());
        }
    }

    /// <summary>
    /// Running totals; RemoveModulePower must subtract the same values when the module leaves.
    /// </summary>
    private void AddModulePower(ShipBuilding.Modules.Module m)
    {
        PowerUse += m.PowerUsage;
        PowerGain += m.PowerGeneration;
    }

    private void RemoveModulePower(ShipBuilding.Modules.Module m)
    {
        PowerUse -= m.PowerUsage;
        PowerGain -= m.PowerGeneration;
    }

    internal void ClearUndo()
    {
        // Resetting the index to -1 restores the empty-list state that AddCurrentToUndo relies on.
        _undoList.Clear();
        _undoIndex = -1;
        EventManager.Send(new Events.UndoListForShipChangedEvent());
    }

    private void ClearPowerUse()
    {
        PowerUse = 0;
        PowerGain = 0;
    }

    public void HighlightCells(ShipBuilding.Modules.Module m)
    {
        InvokeOnRealCells<ShipBuilding.Modules.ShipBuildCell>(
                cell => cell.SelectHighlight(m)
                );
    }

    public void CancelHighlight(bool instant = false)
    {
        InvokeOnRealCells<ShipBuilding.Modules.ShipBuildCell>(
                cell => cell.CancelHighlight(instant)
                );
    }

    /// <summary>
    /// Walks the blueprint area column by column and calls the action only for real cells of type
    /// T. Nothing is called when cells are not loaded.
    /// </summary>
    internal void InvokeOnRealCells<T>(System.Action<T> action) where T : ShipCell
    {
        if (_grid == null || Blueprint == null)
        {
            return;
        }
        for (int x = 0; x < Blueprint.width; x++)
        {
            for (int y = 0; y < Blueprint.height; y++)
            {
                T cell;
                if (_grid[x, y] is T && (cell = _grid[x, y] as T).IsReal)
                {
                    action(cell);
                }
            }
        }
    }

    /// <summary>
    /// Same walk as InvokeOnRealCells, but non-real cells of type T are included.
    /// </summary>
    private void InvokeOnAllCells<T>(System.Action<T> action) where T : ShipCell
    {
        if (_grid == null || Blueprint == null)
            return;

        for (int x = 0; x < Blueprint.width; x++)
        {
            for (int y = 0; y < Blueprint.height; y++)
            {
                if (_grid[x, y] is T cellT)
                {
                    action(cellT);
                }
            }
        }
    }

    /// <summary>
    /// Stops after the first real empty cell of type T, scanning column by column and, within each
    /// column, from the bottom row up.
    /// </summary>
    public void InvokeOnFirstEmptyCell<T>(System.Action<T> action) where T : ShipCell
    {
        if (_grid == null || Blueprint == null)
        {
            return;
        }
        int xLength = _grid.GetLength(0);
        int yLength = _grid.GetLength(1);
        for (int x = 0; x < xLength; x++)
        {
            for (int y = 0; y < yLength; y++)
            {
                T cell;
                if (_grid[x, y] is T && (cell = _grid[x, y] as T).IsReal && cell.IsEmpty)
                {
                    action(cell);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Saves only cells that return data, together with the blueprint name, the mod mask and the
    /// application version.
    /// </summary>
    public ShipData GetShipSaveData()
    {
        System.Collections.Generic.List<CellData> cells = new System.Collections.Generic.List<CellData>();
        InvokeOnRealCells<ShipCell>(cell =>
                {
                    CellData data = cell.GetSaveData();
                    if (data != null)
                    {
                        cells.Add(data);
                    }
                });
        return new ShipData(Blueprint.name, Mods, global::Data.CustomScriptableObject<Settings>.Instance.applicationVersionHACK, cells);
    }

    /// <summary>
    /// Power cycles every 5 s: the ship is powered while its cycle position is at or below the
    /// power ratio. A ratio of 0.6 keeps it on for about 3 s and off for 2 s in each cycle. The
    /// main player's meter shows the cycle position as a rotation.
    /// </summary>
    private void UpdatePowerLogic()
    {
        _currentPowerCycle += UnityEngine.Time.deltaTime / PowerCyclePeriod;
        if (_currentPowerCycle > 1)
        {
            _currentPowerCycle = 0;
        }
        if (IsMainPlayer)
        {
            NonPersistentSingleton<PowerMeter>.Instance.SetIndicatorRotation(_currentPowerCycle * 360);
        }
        // Adding float.Epsilon lets a ratio exactly equal to the cycle position count as powered.
        _hasPower = CurrentPowerRatio - _currentPowerCycle + float.Epsilon >= 0;
        m_offlineEffect.SetActive(!_hasPower);
        if (_hadPower != _hasPower)
        {
            _hadPower = _hasPower;
            if (_hasPower)
            {
                EnableModules();
            }
            else
            {
                DisableModules();
            }
        }
    }

    /// <summary>
    /// Engine output depends on which engines are enabled, so force and caps are recomputed after
    /// switching.
    /// </summary>
    private void DisableModules()
    {
        for (int i = 0; i < _modules.Count; i++)
        {
            _modules[i].IsEnabled = false;
        }
        CalculateEnginePower();
        CalculateVelocityCaps();
    }

    /// <summary>
    /// Mirrors DisableModules, restoring full engine output once power returns.
    /// </summary>
    private void EnableModules()
    {
        for (int i = 0; i < _modules.Count; i++)
        {
            _modules[i].IsEnabled = true;
        }
        CalculateEnginePower();
        CalculateVelocityCaps();
    }

    private void Update()
    {
        // Runs every frame, even outside battle, so a destroyed ship keeps its wind-down sequence
        // going.
        DoDestructionEffect();
        if (isInBattle)
        {
            UpdatePowerLogic();
            UpdateHealthGrid();
            IsInRange = false;
            for (int i = 0; i < _guns.Count; i++)
            {
                if (_guns[i].InRange)
                {
                    IsInRange = true;
                    break;
                }
            }
            // A ship that produces no power has all of its modules destroyed at once.
            if (PowerGain <= 0)
            {
                ImminentExplode();
            }
        }
        else if (m_offlineEffect != null)
        {
            m_offlineEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Called only from powered FixedUpdate, so the timer pauses while the ship is offline. Near
    /// the end it bumps the camera zoom for main ships, ramps the effect up, sets IsWarping 0.05 s
    /// early and then warps. Setting the timer to float.MaxValue first keeps the warp from firing
    /// twice before Warp resets it.
    /// </summary>
    private void UpdateWarp()
    {
        if (_warpEngines.Count > 0)
        {
            _timeToWarp -= UnityEngine.Time.deltaTime;
            if (_timeToWarp < 0.5f && !IsSupport)
            {
                NonPersistentSingleton<BattleCameraController>.Instance.BumpZoom();
            }
            if (_timeToWarp < m_warpEffect.RampUpDuration + 0.05f)
            {
                m_warpEffect.RampUp();
            }
            if (_timeToWarp < 0.05f)
            {
                IsWarping = true;
            }
            if (_timeToWarp < 0.0f)
            {
                _timeToWarp = float.MaxValue;
                Warp();
            }
        }
    }

    /// <summary>
    /// Moves to a point around the first enemy and faces it. Without enemies, only the timer resets
    /// and the event fires.
    /// </summary>
    private void Warp()
    {
        if (_enemies.Count > 0)
        {
            Ship target = _enemies[0];
            UnityEngine.Transform tf = target.Transform;
            // The minimum distance keeps the two grids apart: half of each grid's diagonal plus a
            // configured margin.
            float minDist = GridSize.magnitude / 2 + target.GridSize.magnitude / 2 + global::Data.CustomScriptableObject<Settings>.Instance.Warp.MinDistanceCoeff;
            float distance = CalculateAverageRange() * global::Data.CustomScriptableObject<Settings>.Instance.Warp.MaxDistanceCoeff > minDist
                            ? UnityEngine.Random.Range(minDist, MaxRange)
                            : minDist;
            // The enemy's forward points along its z rotation plus 90°; another 180° gives the
            // direction behind it, spread by the configured left and right limits. Euler then
            // wraps the angle into 0–360.
            float angleDeg = tf.eulerAngles.z + 90 + 180;
            float angleRad = UnityEngine.Quaternion.Euler(new UnityEngine.Vector3(0,
                                                                                 0,
                                                                                 UnityEngine.Random.Range(angleDeg - global::Data.CustomScriptableObject<Settings>.Instance.Warp.LeftCircleLimit,
                                                                                                          angleDeg + global::Data.CustomScriptableObject<Settings>.Instance.Warp.RightCircleLimit))).eulerAngles.z * UnityEngine.Mathf.Deg2Rad;
            UnityEngine.Vector2 newPos = new UnityEngine.Vector2(UnityEngine.Mathf.Cos(angleRad), UnityEngine.Mathf.Sin(angleRad)) * distance;
            Transform.position = tf.position + (UnityEngine.Vector3)newPos;
            // Adding 90° turns the ship's up vector opposite to the offset, so it points back at
            // the enemy.
            float newRot = angleRad * UnityEngine.Mathf.Rad2Deg + 90;
            Transform.rotation = UnityEngine.Quaternion.Euler(0f, 0f, newRot);
            // Velocity and turn speed are zeroed so that no earlier motion carries over after the
            // jump.
            Rigidbody2D.velocity = UnityEngine.Vector2.zero;
            _currentTurnSpeed = 0;
        }
        int totalWarpPower = 0;
        foreach (ShipBuilding.Modules.WarpEngine m in _warpEngines)
        {
            totalWarpPower += m.WarpPower;
        }
        _timeToWarp = 5f + (float)_totalModuleSlotCount / totalWarpPower;
        _timeToWarp += UnityEngine.Random.Range(0f, 2f);
        m_warpEffect.RampDown();
        IsWarping = false;
        WarpPerformed?.Invoke();
    }

    private void OnDestroy()
    {
        if (_engineLoop != null)
        {
            _engineLoop.Stop();
        }
    }

    /// <summary>
    /// Once the ship is destroyed, its velocity decays by 10% per frame. The first frame stops the
    /// engine sound and plays a final explosion, sized by grid area, that follows the ship. Later
    /// frames deactivate the ship after more than 1 s.
    /// </summary>
    private void DoDestructionEffect()
    {
        if (_isDestroyed)
        {
            Rigidbody2D.velocity *= 0.9f;
            if (!_isDestroyExploding)
            {
                if (_engineLoop != null)
                {
                    _engineLoop.Stop();
                }
                Audio.AudioManager.Instance.Play(Audio.Channel.SoundEffectsExplosion, m_finalDestructionExplosionSound);
                Effect effect = m_finalDestructionExplosionSmall;
                // Area thresholds: a 5x5 grid (25) gets the small effect, 6x10 (60) the large one,
                // and 136 or more the giant one.
                float gridArea = GridSize.x * GridSize.y;
                if (gridArea >= 30)
                {
                    effect = m_finalDestructionExplosionMedium;
                }
                if (gridArea >= 60)
                {
                    effect = m_finalDestructionExplosionLarge;
                }
                if (gridArea >= 136)
                {
                    effect = m_finalDestructionExplosionGiant;
                }
                Effect explosion = NonPersistentSingleton<EffectManager>.Instance.SpawnExplosion(10, effect, Transform.position);
                if (explosion)
                {
                    explosion.Follow = transform;
                }
                _isDestroyExploding = true;
            }
            else
            {
                _destructionTimer += UnityEngine.Time.deltaTime;
                if (_destructionTimer > 1f)
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// With the health grid forced visible, alpha fades in to 1. Otherwise recent damage fades it
    /// in and resets the cap to 1; once _damageReceivedTimer runs out, alpha fades out while the
    /// cap decays at the fade-in speed. With default speeds the cap reaches 0 within 0.5 s, ahead
    /// of alpha's fade at 1 per second.
    /// </summary>
    private void UpdateHealthGrid()
    {
        if (Settings.IsHealthGridVisible)
        {
            BaseHealthAlpha = UnityEngine.Mathf.Min(1f, BaseHealthAlpha + m_healthAlphaFadeInSpeed * UnityEngine.Time.deltaTime);
            _trueAlphaMax = 1f;
        }
        else
        {
            if (_damageReceivedTimer <= 0f)
            {
                _damageReceivedTimer = 0f;
                BaseHealthAlpha -= m_healthAlphaFadeOutSpeed * UnityEngine.Time.deltaTime;
            }
            else
            {
                _damageReceivedTimer -= UnityEngine.Time.deltaTime;
                BaseHealthAlpha += m_healthAlphaFadeInSpeed * UnityEngine.Time.deltaTime;
                _trueAlphaMax = 1f;
            }
            // The cap decays every frame, so while damage keeps the timer running it sits just
            // below 1.
            _trueAlphaMax = UnityEngine.Mathf.Max(_trueAlphaMax - m_healthAlphaFadeInSpeed * UnityEngine.Time.deltaTime, 0f);
            BaseHealthAlpha = UnityEngine.Mathf.Clamp(BaseHealthAlpha, 0f, _trueAlphaMax);
        }
    }

    private void FixedUpdate()
    {
        // Battle steering runs only in battle, but the speed and turn caps further down apply
        // whenever the body is dynamic.
        if (isInBattle)
        {
            UnityEngine.Vector2 v1 = Transform.up;
            UnityEngine.Vector2 v2 = _enemies[0].Transform.position - Transform.position;
            // Signed angle from the ship's up vector to the enemy, taken as atan2 of the cross and
            // dot products, in degrees from -180 to 180. A positive value means the enemy lies
            // counterclockwise.
            _relativeAngleToEnemy = UnityEngine.Mathf.Atan2(v1.x * v2.y - v2.x * v1.y, v1.x * v2.x + v1.y * v2.y) % (UnityEngine.Mathf.PI * 2);
            _relativeAngleToEnemy *= UnityEngine.Mathf.Rad2Deg;
            float distance = UnityEngine.Vector3.Distance(Transform.position, _enemies[0].Transform.position);
            _movementManager.Update(this, _enemies[0], _relativeAngleToEnemy, distance);
            UnityEngine.Vector2 rawDir = _movementManager.requestedRelativeDirection;
            // Sideways thrust is halved and backward thrust is cut to 0.8, so a request of (1, -1)
            // becomes about (0.35, -0.57).
            UnityEngine.Vector2 val = rawDir.normalized;
            val.x *= 0.5f;
            if (val.y < 0f)
            {
                val.y *= 0.8f;
            }
            if (_hasPower)
            {
                UpdateWarp();
                // rawDir now has length 1 whenever any thrust is requested and 0 otherwise; that
                // length is the target scale for the jets.
                rawDir = val.normalized;
                UpdateEngineJets(rawDir.magnitude);
                float movementBonus = 1f;
                for (int i = 0; i < _speedBoosts.Count; i++)
                {
                    movementBonus += _speedBoosts[i].movementBonus;
                }
                // The force scales with engine force and the summed boost factor, and is applied
                // in the ship's local frame.
                UnityEngine.Vector2 forcePower = val * _engineForce * movementBonus;
                Rigidbody2D.AddRelativeForce(forcePower);
                Turn();

                // Pitch targets 1 plus current speed over max speed and eases toward it. Only the
                // main player's ship starts the looping engine sound.
                if (_engineLoop != null)
                {
                    const float basicPitch = 1f;
                    val = Rigidbody2D.velocity;
                    float pitch = basicPitch + (val.magnitude / _maxVelocity);
                    _engineLoop.pitch += (pitch - _engineLoop.pitch) * UnityEngine.Time.deltaTime;
                }
                else if (IsMainPlayer)
                {
                    _engineLoop = Audio.AudioManager.Instance.Play(Audio.Channel.SoundEffectsGeneric, Blueprint.engineLoopAudioClip);
                    if (_engineLoop != null)
                        _engineLoop.loop = true;
                }
            }
            else
            {
                // Without power, the jets ease toward 0.2 and the pitch eases back to 1.
                if (_engineLoop != null)
                {
                    _engineLoop.pitch += (1f - _engineLoop.pitch) * UnityEngine.Time.deltaTime;
                }
                UpdateEngineJets(0.2f);
            }
            // Within blueprint height times the multiplier, the ship picks a random side once. It
            // drops that choice only when farther away than that; at exactly that distance the
            // choice is kept.
            if (v2.magnitude < Blueprint.height * m_dodgeDistanceMultiplier && !_dodgeSideDecided)
            {
                _dodgeSideDecided = true;
                _dodgeSide = (UnityEngine.Random.value < 0.5f ? Ship.DodgeSides.Left : Ship.DodgeSides.Right);
            }
            else
            {
                if (v2.magnitude > Blueprint.height * m_dodgeDistanceMultiplier)
                {
                    _dodgeSideDecided = false;
                }
            }
            if (_dodgeSideDecided)
            {
                if (_dodgeSide == Ship.DodgeSides.Right)
                {
                    // The direction perpendicular to the enemy, minus 0.2 of the direction toward
                    // it, veers slightly away. Scaling by mass gives the same acceleration at any
                    // mass.
                    UnityEngine.Vector2 dodgeForce = new UnityEngine.Vector2(v2.y, -v2.x) - v2 * 0.2f;
                    Rigidbody2D.AddForce(dodgeForce.normalized * _mass * 7f);
                }
                else
                {
                    UnityEngine.Vector2 dodgeForce = new UnityEngine.Vector2(-v2.y, v2.x) - v2 * 0.2f;
                    Rigidbody2D.AddForce(dodgeForce.normalized * _mass * 7f);
                }
            }
            UpdateSpeedBoosts();
        }
        if (Rigidbody2D != null)
        {
            if (Rigidbody2D.bodyType == UnityEngine.RigidbodyType2D.Dynamic)
            {

                float temporaryMaxVelocity = 1f;
                float temporaryTurnVelocity = 1f;
                for (int i = 0; i < _speedBoosts.Count; i++)
                {
                    temporaryMaxVelocity += _speedBoosts[i].movementBonus;
                    temporaryTurnVelocity += _speedBoosts[i].turnBonus;
                }

                // Turn speed above the boosted cap is eased toward the cap by fixedDeltaTime each
                // step rather than clipped.
                if (_currentTurnSpeed > _maxTurnSpeed * temporaryTurnVelocity)
                {
                    _currentTurnSpeed = UnityEngine.Mathf.Lerp(_currentTurnSpeed, _maxTurnSpeed * temporaryTurnVelocity, UnityEngine.Time.fixedDeltaTime);
                }
                else if (_currentTurnSpeed < -_maxTurnSpeed * temporaryTurnVelocity)
                {
                    _currentTurnSpeed = UnityEngine.Mathf.Lerp(_currentTurnSpeed, -_maxTurnSpeed * temporaryTurnVelocity, UnityEngine.Time.fixedDeltaTime);
                }
                // Speed above three times the maximum is clipped outright; speed above the boosted
                // maximum eases back toward the unboosted maximum.
                if (Rigidbody2D.velocity.magnitude > _maxVelocity * 3f)
                {
                    Rigidbody2D.velocity = Rigidbody2D.velocity.normalized * _maxVelocity * 3f;
                }
                else if (Rigidbody2D.velocity.magnitude > _maxVelocity * temporaryMaxVelocity)
                {
                    Rigidbody2D.velocity = UnityEngine.Vector2.Lerp(Rigidbody2D.velocity, Rigidbody2D.velocity.normalized * _maxVelocity, UnityEngine.Time.fixedDeltaTime);
                }
                // Angular velocity is clipped outright to three times the boosted turn cap.
                if (UnityEngine.Mathf.Abs(Rigidbody2D.angularVelocity) > _maxTurnSpeed * 3f * temporaryTurnVelocity)
                {
                    Rigidbody2D.angularVelocity = Rigidbody2D.angularVelocity > 0 ? 3f * _maxTurnSpeed * temporaryTurnVelocity : -3f * _maxTurnSpeed * temporaryTurnVelocity;
                }
            }
        }
    }

    /// <summary>
    /// Eases the jet scale toward p at a rate of 4 per second. The burning look follows whether any
    /// boost is active.
    /// </summary>
    private void UpdateEngineJets(float p)
    {
        _engineScale += (p - _engineScale) * UnityEngine.Time.deltaTime * 4;
        UnityEngine.Vector3 scale = UnityEngine.Vector3.one * (_engineScale * Blueprint.engineGlowScale);
        scale.z = 1f;
        bool isBurning = _speedBoosts.Count > 0;
        for (int i = 0; i < _engineJets.Count; i++)
        {
            EngineAnimator engineAnimator = _engineJets[i];
            engineAnimator.IsBurning = isBurning;
            engineAnimator.Transform.localScale = scale;
        }
    }

    /// <summary>
    /// Sets the jet scale directly from p with no easing, unlike UpdateEngineJets.
    /// </summary>
    public void EnableEngineJets(float p)
    {
        UnityEngine.Vector3 scale = UnityEngine.Vector3.one * p * Blueprint.engineGlowScale;
        scale.z = 1f;
        bool isBurning = _speedBoosts.Count > 0;
        for (int i = 0; i < _engineJets.Count; i++)
        {
            EngineAnimator engineAnimator = _engineJets[i];
            engineAnimator.IsBurning = isBurning;
            engineAnimator.Transform.localScale = scale;
        }
    }

    /// <summary>
    /// Adds 0.2 s of the current angular velocity as lookahead, and applies torque only while not
    /// already at max turn speed in the chosen direction. Torque ramps up with the angle until 15°,
    /// so at 7.5° half the torque is applied.
    /// </summary>
    private void Turn()
    {
        _newRelativeAngle = Rigidbody2D.angularVelocity * 0.2f - _relativeAngleToEnemy;
        float turnDirection = _newRelativeAngle > 0 ? -1 : 1;
        if ((turnDirection > 0 && Rigidbody2D.angularVelocity < _maxTurnSpeed) || (turnDirection < 0 && Rigidbody2D.angularVelocity > -_maxTurnSpeed))
        {
            float temporaryTurnVelocity = 1f;
            for (int i = 0; i < _speedBoosts.Count; i++)
            {
                temporaryTurnVelocity += _speedBoosts[i].turnBonus;
            }
            const float turnClampToFromValue = 15f;
            const float turnClampMinValue = 0f;
            const float turnClampMaxValue = 1f;
            float turnClamp = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.Abs(_relativeAngleToEnemy) / turnClampToFromValue, turnClampMinValue, turnClampMaxValue);
            Rigidbody2D.AddTorque(_torque * turnDirection * turnClamp * temporaryTurnVelocity);
        }
    }

    /// <summary>
    /// Counts the module's slots as destroyed, removes it from the lists and the power totals, and
    /// recomputes engines. With no modules left, the ship is reported destroyed. Unless
    /// imminentAllowed is false, the ship may also explode early and report the loss of all guns
    /// once.
    /// </summary>
    public void ModuleDestroyed(ShipBuilding.Modules.Module m, bool imminentAllowed = true)
    {
        _destroyedModuleSlotCount += m.SlotCount;
        _modules.Remove(m);
        _guns.Remove(m as ShipBuilding.Modules.Gun);
        _engines.Remove(m as ShipBuilding.Modules.Engine);
        _warpEngines.Remove(m as ShipBuilding.Modules.WarpEngine);
        _afterBurners.Remove(m as ShipBuilding.Modules.AfterBurner);
        RemoveModulePower(m);
        CalculateEnginePower();
        CalculateVelocityCaps();
        if (_modules.Count == 0)
        {
            BattleManager.Instance.ShipDestroyed(this);
            _isDestroyed = true;
        }
        if (imminentAllowed)
        {
            UpdateImminentDestruction();
            if (_guns.Count == 0 && !_gunFailureReported)
            {
                _gunFailureReported = true;
                BattleManager.Instance.GunsDestroyed(this);
            }
        }
    }

    public bool HasGuns()
    {
        return _guns.Count > 0;
    }

    /// <summary>
    /// The chance is 3 times the destroyed slot fraction above one half: 0 at 50%, 0.6 at 70%, and
    /// certain from about 83.3%. It is rolled on each destruction until an imminent explosion has
    /// happened.
    /// </summary>
    private void UpdateImminentDestruction()
    {
        const float divisionDamage = 3.0f;
        float destructionChance = 0f + (_destroyedModuleSlotCount / (float)_totalModuleSlotCount - 0.5f) * divisionDamage;
        if (!_imminentExploded && UnityEngine.Random.value < destructionChance)
        {
            ImminentExplode();
        }
    }

    /// <summary>
    /// The loop ends only if each ImminentDestroy call removes that module from _modules, as
    /// ModuleDestroyed does.
    /// </summary>
    public void ImminentExplode()
    {
        _imminentExploded = true;
        while (_modules.Count > 0)
        {
            _modules[0].ImminentDestroy();
        }
    }

    /// <summary>
    /// CalculateEnginePower must run right before this, because _engineTurn is scaled by 50 here
    /// and would keep growing on a second call. Max speed is force over mass, so force 20 with mass
    /// 10 gives 2. Torque is the max turn speed divided by 50.
    /// </summary>
    private void CalculateVelocityCaps()
    {
        const float movementMultiplier = 1f;
        const float factorMultipier = 1f;
        const float turnMultipier = 1f;
        const float torqueMultipier = 1f;
        const float divisionTurnMultiplier = 50f;

        _engineTurn *= divisionTurnMultiplier;
        _maxVelocity = (_engineForce * movementMultiplier / (_mass * factorMultipier));
        _maxTurnSpeed = _engineTurn * turnMultipier / (_mass * turnMultipier);
        _torque = _maxTurnSpeed / UnityEngine.Mathf.Pow(torqueMultipier, 2) / divisionTurnMultiplier;
    }

    /// <summary>
    /// Totals combine a base part from mass and blueprint speeds with every engine's power and
    /// turn, recorded once. Output is a quarter of the totals plus three quarters times the enabled
    /// share of engine area. With 2 of 4 area cells enabled that is 0.625 of the totals; a ship
    /// with no engine area keeps 0.25.
    /// </summary>
    private void CalculateEnginePower()
    {
        const float movementMultipier = 1f;
        const float turnMultipier = 1f;
        const float valueA = 0.25f;
        const float valueB = 0.75f;

        float totalForce = _mass * Blueprint.baseMovementSpeed * movementMultipier;
        float totalTurn = _mass * Blueprint.baseTurnSpeed * turnMultipier;
        if (_firstEngineCalculation)
        {
            _totalEngineArea = _engines.Sum(e => e.Size.x * e.Size.y);
            _firstEngineCalculation = false;
            _engineTotalForce = totalForce;
            _engineTotalTurn = totalTurn;
            for (int i = 0; i < _engines.Count; i++)
            {
                _engineTotalForce += _engines[i].EnginePower;
                _engineTotalTurn += _engines[i].TurnSpeed;
            }
        }
        int aliveEngineArea = _engines.Where(e => e.IsEnabled).Sum(e => e.Size.x * e.Size.y);
        float ratio = 0f;
        if (_totalEngineArea != 0)
        {
            ratio = aliveEngineArea / (float)_totalEngineArea * valueB;
        }
        _engineForce = _engineTotalForce * valueA + _engineTotalForce * ratio;
        _engineTurn = _engineTotalTurn * valueA + _engineTotalTurn * ratio;
    }

    /// <summary>
    /// Sums damage divided by AttackSpeed for each gun; guns with a non-positive AttackSpeed are
    /// skipped.
    /// </summary>
    private float GetDPS()
    {
        float result = 0;
        foreach (ShipBuilding.Modules.Gun gun in _guns)
        {
            if (gun.AttackSpeed > 0)
            {
                result += gun.Damage / gun.AttackSpeed;
            }
        }
        return result;
    }

    private float GetSpeed()
    {
        return _engines.Sum(engine => engine.EnginePower);
    }

    private long GetHp()
    {
        return (long)_modules.Sum(module => module.MaxHealth);
    }

    private long GetMass()
    {
        return (long)_modules.Sum(module => module.Mass);
    }

    /// <summary>
    /// Snapshot of the ship's stats; AddShipValues lets callers sum these across ships.
    /// </summary>
    public ShipValues GetShipValues()
    {
        return new ShipValues
        {
            Dps = GetDPS(),
            Speed = GetSpeed(),
            Hp = GetHp(),
            Mass = GetMass()
        };
    }

    internal int ModCount()
    {
        return Blueprint.Mods.Count;
    }

    /// <summary>
    /// Reads 0 when there is no data; setting it requires Data to be non-null.
    /// </summary>
    public int Mods
    {
        get { return Data?.ModMask ?? 0; }
        private set { Data.ModMask = value; }
    }

    internal int GetModHardCost(int index)
    {
        return Blueprint.Mods[index].HardCost;
    }

    internal int GetModSchemeCost(int index)
    {
        return Blueprint.Mods[index].SchemeCost;
    }

    internal string GetModName(int index)
    {
        return Blueprint.Mods[index].Name;
    }

    /// <summary>
    /// The index is a bit position, so mod 2 checks mask 4.
    /// </summary>
    public bool HasMod(int index)
    {
        int mod = (1 << index);
        return (Mods & mod) == mod;
    }

    public bool HasAllMods()
    {
        for (int i = 0; i < ModCount(); i++)
        {
            if (!HasMod(i))
            {
                return false;
            }
        }
        return true;
    }

    private ShipData Data { get; set; }

    /// <summary>
    /// Creates the canvas under the ship on first show and destroys it on hide. Each show sets its
    /// position and count again.
    /// </summary>
    private void ToggleSupportCanvas(bool isVisible, int count, int modMask)
    {
        if (isVisible)
        {
            if (_supportCanvas == null)
            {
                _supportCanvas = UnityEngine.GameObject.Instantiate(
                                                         global::Data.CustomScriptableObject<Data.BlueprintDatabase>.Instance.SupportCanvasPrefab,
                                                         Transform);
                _supportCanvas.name = $"SupportCanvas: {BlueprintId}";
            }
            _supportCanvas.Init(new UnityEngine.Vector3(0, CalculateSupportCanvasOffset(modMask)), count);
        }
        else if (_supportCanvas != null)
        {
            UnityEngine.GameObject.Destroy(_supportCanvas.gameObject);
            _supportCanvas = null;
        }
    }

    private void UpdateSupportCanvasPosition(int modMask)
    {
        _supportCanvas.Init(new UnityEngine.Vector3(0, CalculateSupportCanvasOffset(modMask)));
    }

    /// <summary>
    /// Offset, in local units from the ship's centre, to the lowest row containing a cell enabled
    /// under modMask. With height 10 and lowest row 2 it is -3. It falls back to row 0 when nothing
    /// matches.
    /// </summary>
    private float CalculateSupportCanvasOffset(int modMask)
    {
        int w = Blueprint.width;
        int h = Blueprint.height;
        int[] m = Blueprint.modGrid;
        ModuleTypes[] g = Blueprint.grid;

        int GetLowestGridLine()
        {
            // Y = 0 is at the bottom
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int idx = y * w + x;
                    if ((int)g[idx] > 0 && modMask.HasFlag(m[idx]))
                    {
                        return y;
                    }
                }
            }
            return 0;
        }

        return GetLowestGridLine() - h * 0.5f;
    }

    /// <summary>
    /// Removes current modules, then fills every real cell with a 1x1 module: an engine where
    /// engines are allowed, otherwise a reactor or weapon at random. The modules flag is then set
    /// so LoadModules does not refill.
    /// </summary>
    internal void FillShipWithRandomModules()
    {
        Data.ModuleDatabase db = global::Data.CustomScriptableObject<Data.ModuleDatabase>.Instance;
        ShipBuilding.Modules.Module engine = db.GetModulePrefab("Engine1x1");
        ShipBuilding.Modules.Module weapon = db.GetModulePrefab("Ballistic1x1");
        ShipBuilding.Modules.Module energy = db.GetModulePrefab("Reactor1x1");
        UnloadModules();
        InvokeOnRealCells<ShipCell>(cell =>
        {
            ShipBuilding.Modules.Module prefab = cell.HasModuleFlag(ModuleTypes.Engine)
                                                  ? engine
                                                  : UnityEngine.Random.value > 0.5f ? energy : weapon;

            var module = Instantiate(prefab);
            module.Init(false);
            PlaceModule(cell.GridPosition.x, cell.GridPosition.y, module, true);
        });
        LoadState |= ShipLoadState.Modules;
    }

    public void ReloadData(ShipLoadState target)
    {
        // Reloads with the current Data, so only the target flags change.
        LoadData(Data, target);
    }

    /// <summary>
    /// Replaces Data and rebuilds the modules. Undo passes false so the ring survives.
    /// </summary>
    public void ReloadModules(ShipData data, bool clearUndo = true)
    {
        if (clearUndo)
        {
            ClearUndo();
        }
        Data = data;
        UnloadModules();
        LoadModules(false);
    }

    /// <summary>
    /// Applies each layer in order, blueprint first since the rest read it; every flag either loads
    /// or unloads its layer. Cells and modules are rebuilt only with their Reload flags. Modules
    /// load in battle mode only when target is exactly Battle, and support ships show or hide their
    /// canvas.
    /// </summary>
    public void LoadData(ShipData data, ShipLoadState target)
    {
        Data = data;
        if (target.HasFlag(ShipLoadState.Blueprint))
        {
            LoadBlueprint(global::Data.CustomScriptableObject<Data.BlueprintDatabase>.Instance.GetBlueprint(data.Blueprint));
        }
        if (target.HasFlag(ShipLoadState.Graphics))
        {
            LoadGraphics();
        }
        else
        {
            UnloadGraphics();
        }
        // && binds tighter than ||, so SpecialOutline only counts for special blueprints.
        if (target.HasFlag(ShipLoadState.Outline) || target.HasFlag(ShipLoadState.SpecialOutline) && IsSpecial)
        {
            LoadOutline();
        }
        else
        {
            UnloadOutline();
        }
        if (target.HasFlag(ShipLoadState.Cells))
        {
            if (target.HasFlag(ShipLoadState.ReloadCells))
            {
                UnloadCells();
            }
            LoadCells(target.HasFlag(ShipLoadState.SpecialCells));
        }
        else
        {
            UnloadCells();
        }
        if (target.HasFlag(ShipLoadState.Modules))
        {
            if (target.HasFlag(ShipLoadState.ReloadModules))
            {
                UnloadModules();
            }
            LoadModules(target == ShipLoadState.Battle);
        }
        else
        {
            UnloadModules();
        }
        if (target.HasFlag(ShipLoadState.Engines))
        {
            LoadEngines();
        }
        else
        {
            UnloadEngines();
        }
        if (IsSupport)
        {
            int numSupports = Parent.Blueprint.supportShipCount;
            bool wantSupportCanvas = target.HasFlag(ShipLoadState.SupportCanvas);
            ToggleSupportCanvas(wantSupportCanvas, numSupports, Mods);
            if (wantSupportCanvas)
            {
                LoadState |= ShipLoadState.SupportCanvas;
            }
            else
            {
                LoadState &= ~ShipLoadState.SupportCanvas;
            }
        }
    }

    private void LoadBlueprint([JetBrains.Annotations.NotNull] Data.Blueprint blueprint)
    {
        // Throws rather than storing null, since nearly every other member reads Blueprint.
        if (blueprint == null)
        {
            throw new System.ArgumentNullException(nameof(blueprint));
        }
        Blueprint = blueprint;
        LoadState |= ShipLoadState.Blueprint;
    }

    private void LoadGraphics()
    {
        if (LoadState.HasFlag(ShipLoadState.Graphics))
        {
            return;
        }
        _shipGraphics.LoadGraphics();
        LoadState |= ShipLoadState.Graphics;
    }

    private void UnloadGraphics()
    {
        if (!LoadState.HasFlag(ShipLoadState.Graphics))
        {
            return;
        }
        _shipGraphics.UnloadGraphics();
        LoadState &= ~ShipLoadState.Graphics;
        // Unloading graphics also marks the outline as unloaded, so the next LoadOutline runs
        // again.
        LoadState &= ~ShipLoadState.Outline;
    }

    private void LoadOutline()
    {
        if (LoadState.HasFlag(ShipLoadState.Outline))
        {
            return;
        }
        _shipGraphics.LoadOutline();
        LoadState |= ShipLoadState.Outline;
    }

    private void UnloadOutline()
    {
        if (!LoadState.HasFlag(ShipLoadState.Outline))
        {
            return;
        }
        _shipGraphics.UnloadOutline();
        LoadState &= ~ShipLoadState.Outline;
    }

    /// <summary>
    /// If cells already exist, only the special marking is switched. Otherwise one cell is built
    /// for every blueprint position, real or not.
    /// </summary>
    private void LoadCells(bool showSpecial)
    {
        if (LoadState.HasFlag(ShipLoadState.Cells))
        {
            if (LoadState.HasFlag(ShipLoadState.SpecialCells) != showSpecial)
            {
                if (showSpecial)
                {
                    LoadState |= ShipLoadState.SpecialCells;
                }
                else
                {
                    LoadState &= ~ShipLoadState.SpecialCells;
                }
                UpdateGrid(showSpecial);
            }
            return;
        }

        int width = Blueprint.width;
        int height = Blueprint.height;
        _grid = new ShipCell[width, height];
        // Centres the grid: a width of 6 gives -2.5, so cells at local x 0 to 5 sit from -2.5 to
        // 2.5. This matches GetCellPos adding half the width.
        m_cellContainer.localPosition = new UnityEngine.Vector3
        {
            x = 0.5f - width / 2f,
            y = 0.5f - height / 2f,
            z = m_cellContainer.localPosition.z
        };
        UnityEngine.Vector3 scale = _cellPrefab.CalculateScale();
        bool[,] diff = null;
        if (showSpecial)
        {
            diff = global::Data.CustomScriptableObject<Data.BlueprintDatabase>.Instance.GetParentDiff(Blueprint);
        }
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                ShipCell cell = Instantiate(_cellPrefab, m_cellContainer);
                cell.gameObject.layer = gameObject.layer;
                foreach (UnityEngine.Transform child in cell.Transform)
                {
                    child.gameObject.layer = gameObject.layer;
                }
                cell.Transform.localPosition = new UnityEngine.Vector3(x, y);
                cell.Transform.localScale = scale;
                _grid[x, y] = cell;
                int modGridIndex = x + y * Blueprint.width;
                cell.GridPosition = new IntVector2(x, y);
                bool isSpecial = showSpecial && diff[x, y];
                // A cell gets its blueprint type only when Mods.HasFlag accepts the cell's mod
                // value; otherwise it gets None.
                cell.SetModuleFlags(Mods.HasFlag(Blueprint.modGrid[modGridIndex]) ? Blueprint.grid[modGridIndex] : ModuleTypes.None, isSpecial);
                cell.Ship = this;
            }
        }
        LoadState |= ShipLoadState.Cells;
        if (showSpecial)
        {
            LoadState |= ShipLoadState.SpecialCells;
        }
        else
        {
            LoadState &= ~ShipLoadState.SpecialCells;
        }
    }

    /// <summary>
    /// Destroys modules and real cells, then every remaining child of the container so non-real
    /// cells go too. The modules flag is cleared as well, since modules cannot outlive their cells.
    /// </summary>
    private void UnloadCells()
    {
        if (!LoadState.HasFlag(ShipLoadState.Cells))
        {
            return;
        }
        _modules.Clear();
        _guns.Clear();
        _engines.Clear();
        _shields.Clear();
        _warpEngines.Clear();
        _afterBurners.Clear();
        InvokeOnRealCells<ShipCell>(cell =>
                {
                    cell.ClearAndDestroyModule();
                    Destroy(cell.gameObject);
                });
        foreach (UnityEngine.Transform child in m_cellContainer)
        {
            Destroy(child.gameObject);
        }
        ClearPowerUse();
        _grid = null;
        LoadState &= ~ShipLoadState.Cells;
        LoadState &= ~ShipLoadState.SpecialCells;
        LoadState &= ~ShipLoadState.Modules;
    }

    /// <summary>
    /// Instantiates one module per saved cell and sums slot counts for the destruction odds. Power
    /// totals are recomputed after all placements.
    /// </summary>
    private void LoadModules(bool isBattle)
    {
        if (LoadState.HasFlag(ShipLoadState.Modules))
        {
            return;
        }
        ClearPowerUse();
        ShipData data = Data;
        _destroyedModuleSlotCount = 0;
        _totalModuleSlotCount = 0;
        if (data.Cells?.Any() == true)
        {
            Data.ModuleDatabase db = global::Data.CustomScriptableObject<Data.ModuleDatabase>.Instance;
            for (int i = 0; i < data.Cells.Count; i++)
            {
                CellData cd = data.Cells[i];
                ShipBuilding.Modules.Module module = Instantiate(db.GetModulePrefab(cd.Module));
                module.Init(isBattle);
                PlaceModule(cd.X, cd.Y, module);
                _totalModuleSlotCount += module.SlotCount;
            }
        }
        CalculatePowerUsage();
        LoadState |= ShipLoadState.Modules;
    }

    /// <summary>
    /// Clears modules but keeps the cells, visiting all cells, real or not.
    /// </summary>
    private void UnloadModules()
    {
        if (!LoadState.HasFlag(ShipLoadState.Modules))
        {
            return;
        }
        _modules.Clear();
        _guns.Clear();
        _engines.Clear();
        _shields.Clear();
        _warpEngines.Clear();
        _afterBurners.Clear();
        InvokeOnAllCells<ShipCell>(cell =>
        {
            cell.ClearAndDestroyModule();
        });
        ClearPowerUse();
        LoadState &= ~ShipLoadState.Modules;
    }

    /// <summary>
    /// Creates one jet per blueprint glow position, on the ship's layer and parented to Transform,
    /// and registers its animator for scaling.
    /// </summary>
    private void LoadEngines()
    {
        if (LoadState.HasFlag(ShipLoadState.Engines))
        {
            return;
        }
        int layer = gameObject.layer;

        foreach (var position in Blueprint.engineGlowPositions)
        {
            UnityEngine.GameObject engine = Instantiate(m_engineJetPrefab);
            engine.layer = layer;
            foreach (UnityEngine.Transform child in engine.transform)
            {
                child.gameObject.layer = layer;
            }
            engine.transform.parent = Transform;
            engine.transform.localPosition = (UnityEngine.Vector3)(position) + new UnityEngine.Vector3(0, 0, ENGINE_DEPTH);
            engine.transform.localScale = new UnityEngine.Vector3 { x = Blueprint.engineGlowScale, y = Blueprint.engineGlowScale, z = 1 };
            _engineJets.Add(engine.GetComponent<EngineAnimator>());
        }
        LoadState |= ShipLoadState.Engines;
    }

    private void UnloadEngines()
    {
        if (!LoadState.HasFlag(ShipLoadState.Engines))
        {
            return;
        }
        foreach (EngineAnimator engine in _engineJets)
        {
            if (engine != null)
            {
                Destroy(engine.gameObject);
            }
        }
        _engineJets.Clear();
        LoadState &= ~ShipLoadState.Engines;
    }

    /// <summary>
    /// A class rather than a struct, so UpdateSpeedBoosts can change an entry's duration in place
    /// through the list.
    /// </summary>
    private class TemporaryBoostData
    {
        public float movementBonus;
        public float turnBonus;
        public float duration;
    }

    /// <summary>
    /// Summable ship stats; AddShipValues adds another ship's values field by field.
    /// </summary>
    public struct ShipValues
    {
        public float Dps;
        public float Speed;
        public long Hp;
        public long Mass;

        public void AddShipValues(ShipValues shipValues)
        {
            Dps += shipValues.Dps;
            Speed += shipValues.Speed;
            Hp += shipValues.Hp;
            Mass += shipValues.Mass;
        }
    }

    private enum DodgeSides
    {
        Left,
        Right
    }
}
