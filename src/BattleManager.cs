/*
 * Runs one battle from start event to reward screen. A StartBattleEvent stores both opponents and
 * changes to the battle scene. The scene-load handler spawns every ship hidden and runs the versus
 * intro, then InitBattle places the ships and starts them. Ship and gun loss reports from ships
 * lead to GameOver. GameOver picks the loser and sends the replay for verification, or grants zero
 * rewards, or leaves practice. The resulting BattleRewardEvent fills the result popup, applies
 * currency and experience, and tracks analytics. The BattleType and BattleSlot set by the GoTo
 * methods steer both the end and the reward path.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Server;
using Server.Request;
using Battle;
using Campaign;
using Data;
using Data.Modules;
using Events;
using ShipBuilding.Modules;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;
using Random = UnityEngine.Random;

public class BattleManager : BehaviourSingleton<BattleManager>, IEscapeHandler
{ 
    /// <summary>
    /// Side ids written to Ship.Side and passed to GameOver as the losing side; the player's ships
    /// are always FriendSide.
    /// </summary>
    public const int FriendSide = 9;
    public const int EnemySide = 8;
    
    [Inject] private readonly BattleSpeedController _battleSpeedController;
    [Inject] private readonly AdvertisingManager _advertisingManager;
    [Inject] private readonly BlueprintDatabase _blueprintDatabase;
    [Inject] private readonly CampaignService _campaignService;
    [Inject] private readonly FirstTimeFlow _firstTimeFlow;
    [Inject] private readonly PlayerService _playerService;
    [Inject] private readonly ServerManager _serverManager;
    [Inject] private readonly PopupManager _popupManager;
    [Inject] private readonly ShipService _shipService;
    [Inject] private readonly Settings _settings;
    [Inject] private readonly PlayerData _player;
    [Inject] private readonly Shipyard _shipyard;
    
    public float BattleDuration { get; set; } = 0;

    [SerializeField] private float _battleStartDistanceMultiplier = 10;
    [SerializeField] private float _battleStartSidewayOffset = 25;

    /// <summary>
    /// Enemy count at InitBattle, before any ship is removed by ShipDestroyed.
    /// </summary>
    public int OriginalEnemyCount { get; set; }

    /// <summary>
    /// Live enemy ships; ShipDestroyed removes entries, while _enemiesStartup keeps the starting
    /// roster so index 0 stays the enemy main ship for end-of-battle stats.
    /// </summary>
    private List<Ship> _enemies = new List<Ship>();
    private List<Ship> _enemiesStartup = new List<Ship>();
    private List<Ship> _allShips = new List<Ship>();
    /// <summary>
    /// Side that lost, set by GameOver; -1 until the first game over of a run.
    /// </summary>
    private int _losingSide = -1;

    public string EnemyName { get; private set; } = "default";

    public string Replay => _recorder?.GetReplay();

    private bool _isGameOver;

    private int _destroyedShips;
    private int _lostShips;

    private List<Ship> _allies;
    private List<Ship> _alliesStartup;
    private OpponentData _playerOpponentData;
    private OpponentData _enemyOpponentData;
    private BattleRecorder _recorder;

    /// <summary>
    /// Ships per side that still have guns; GunsDestroyed decrements these and ends the battle when
    /// one reaches zero.
    /// </summary>
    private int _gunnedEnemyShips;
    private int _gunnedPlayerShips;
    /// <summary>
    /// Name used as the kill reason in stats; LastDamageDone overwrites it unless
    /// _destructionReasonLocked is set.
    /// </summary>
    private string _killingBlowName = "None";
    private ModuleCategories _killingModuleCategory = ModuleCategories.Engine;
    private bool _destructionReasonLocked;
    private int _rerolls;
    private int _levelDiff;
    /// <summary>
    /// True while the forfeit popup is open; the Yes callback checks it so a popup left open after
    /// the battle ended cannot end it again.
    /// </summary>
    private bool _forfeitPopupOn;
    private Popup _forfeitPopup;
    private bool _battleInitialized;

    private static void Log(string message)
    {
        DebugWrapper.Log(message);
    }
    
    private void OnEnable()
    {
        EventManager.Attach<StartBattleEvent>(OnStartBattle);
        EventManager.Attach<BattleRewardEvent>(OnBattleReward);
    }

    private void OnDisable()
    {
        EventManager.Detach<StartBattleEvent>(OnStartBattle);
        EventManager.Detach<BattleRewardEvent>(OnBattleReward);
    }
  
    /// <summary>
    /// Resets per-battle state and starts a fresh recorder. OnSceneLoaded is attached before the
    /// scene change so it catches that change's end event.
    /// </summary>
    private void OnStartBattle(StartBattleEvent e)
    {
        _forfeitPopupOn = false;
        DamageMultiplier = 1;
        _destructionReasonLocked = false;
        
        _playerOpponentData = e.PlayerData;
        _enemyOpponentData = e.EnemyData;
        _rerolls = e.Rerolls;

        _recorder = new BattleRecorder();

        EventManager.Attach<EndSceneChangingEvent>(OnSceneLoaded);
        Doors.Instance.CloseAndChangeScene(SceneName.BattleScene);
        
        _advertisingManager.PrepareInterstitial();
    }

    /// <summary>
    /// Detaches at once, so it handles only the first scene change after OnStartBattle, even when
    /// that change is not to the battle scene.
    /// </summary>
    private void OnSceneLoaded(EndSceneChangingEvent e)
    {
        EventManager.Detach<EndSceneChangingEvent>(OnSceneLoaded);

        if (e.NewScene != SceneName.BattleScene)
            return;

        _allShips = new List<Ship>();
        _allies = new List<Ship>();
        _enemies = new List<Ship>();
        _enemiesStartup = new List<Ship>();
        _alliesStartup = new List<Ship>();

        // Enemies are spawned first, so _allShips lists all enemy ships before the player's; the Z
        // layering in InitBattle depends on this order.
        InstantiateShips(true, _enemyOpponentData.Ship, _enemyOpponentData.ModulesData);
        InstantiateShips(false, _playerOpponentData.Ship, _playerOpponentData.ModulesData);

        // Ships stay hidden during the versus intro and are shown in InitBattle.
        foreach (Ship ship in _allShips)
            ship.gameObject.SetActive(false);

        StartCoroutine(VersusRoutine());
    }

    private IEnumerator VersusRoutine()
    {
        _firstTimeFlow.data.OnBattleStart?.Invoke();
        
        // A nickname of "default" is shown as "You".
        _playerOpponentData.PlayerName = _player.Nickname.Equals("default") ?  "You" : _player.Nickname;
        EnemyName = _enemyOpponentData.PlayerName;
        _player.InsertEnemyName(EnemyName);

        var battleIntroRoutine = NonPersistentSingleton<BattleIntro>.Instance.Init(_playerOpponentData, _enemyOpponentData);
        // Waits for the intro coroutine to finish before placing and starting the ships.
        yield return StartCoroutine(battleIntroRoutine);

        InitBattle();
    }

    private void InitBattle()
    {
        // Spreads supports around the main ship; index 0 of the list is the main ship itself and
        // is skipped. The offset is s*5 with alternating sign: s=0 gives 0, s=1 gives +5, s=2
        // gives -10, s=3 gives +15 on the x axis.
        void PlaceSupports(Ship main, List<Ship> supports)
        {
            var s = 0;
            for (int i = 1; i < supports.Count; i++)
            {
                var support = supports[i];
                var dir = s % 2 == 0 ? -1 : 1 ;
                support.Transform.position = main.Transform.position + new Vector3(s * 5 * dir, 0);
                support.Transform.rotation = main.Transform.rotation;
                s++;
            }
        }

        BattleDuration = 0;
        _isGameOver = false;
        _lostShips = 0;
        _destroyedShips = 0;

        foreach (Ship ship in _allShips)
            ship.gameObject.SetActive(true);

        var trackerManager = BehaviourSingleton<TrackerManager>.Instance;
        // Arena start tracking only for Classic battles; the main ships are index 0 because
        // InstantiateShip adds the main before its supports.
        if (trackerManager != null && BattleType == BattleType.Classic)
        {
            trackerManager.PrepareEvent(TrackEventName.TE_BattleArenaStart);
            trackerManager.AddEventAttribute("EnemyShip", _enemies[0].BlueprintId);
            trackerManager.AddEventAttribute("MyShip", _allies[0].BlueprintId);
            trackerManager.FlushPreparedEvent();
        }

        NonPersistentSingleton<BattleCameraController>.Instance.SetShips(new Ship[] {_allies[0], _enemies[0]});

        var main = _allies[0];
        var enemy = _enemies[0];

        // Positive when the player's main ship needs a higher level than the enemy's; passed on in
        // BattleEndedEvent.
        _levelDiff = main.RequiredLevel - enemy.RequiredLevel;
        OriginalEnemyCount = _enemies.Count;
        
        main.IsPlayer = true;
        NonPersistentSingleton<PowerMeter>.Instance.Ship = main;

        // Start distance scales with hull height. With multiplier 10, a grid 4 tall starts the
        // player at y = -40, and a grid 6 tall starts the enemy at y = 60, rotated 180 degrees to
        // face down.
        float originalYDistance = main.GridSize.y * _battleStartDistanceMultiplier;
        float enemyYDistance = enemy.GridSize.y * _battleStartDistanceMultiplier;

        main.Transform.position = new Vector3(Random.Range(-_battleStartSidewayOffset, _battleStartSidewayOffset), -originalYDistance);
        enemy.Transform.position = new Vector3(Random.Range(-_battleStartSidewayOffset, _battleStartSidewayOffset), enemyYDistance);
        enemy.Transform.rotation = Quaternion.Euler(0, 0, 180);

        PlaceSupports(enemy, _enemies);
        PlaceSupports(main, _allies);

        // Gives each ship its own Z layer, two apart, in reverse list order: with 4 ships, index 0
        // gets Z 6 and index 3 gets Z 0.
        for (int i = 0; i < _allShips.Count; i++)
        {
            int baseZ = (_allShips.Count - i - 1) * 2;
            _allShips[i].Transform.SetZ(baseZ);
        }

        _gunnedEnemyShips = 0;
        _gunnedPlayerShips = 0;

        // Sums each side's start values for the replay record; enemies also add their cell count
        // as the recorder's total-slots figure.
        Ship.ShipValues alliesSV = new Ship.ShipValues();
        foreach (Ship ship in _allies)
        {
            ship.SetEnemies(_enemies);
            ship.StartBattle(BattleManager.FriendSide, BattleType);

            alliesSV.AddShipValues(ship.GetShipValues());

            if (ship.HasGuns()) _gunnedPlayerShips++;
        }

        int totalSquares = 0;
        Ship.ShipValues enemiesSV = new Ship.ShipValues();

        foreach (Ship ship in _enemies)
        {
            ship.SetEnemies(_allies);
            ship.StartBattle(BattleManager.EnemySide, BattleType);

            enemiesSV.AddShipValues(ship.GetShipValues());
            totalSquares += ship.GetRealCellCount;

            if (ship.HasGuns()) _gunnedEnemyShips++;
        }

        _recorder.SetStartValues(alliesSV.Dps, enemiesSV.Dps, alliesSV.Speed, enemiesSV.Speed,
            alliesSV.Mass, enemiesSV.Mass, alliesSV.Hp, enemiesSV.Hp, totalSquares);
        
        // _battleInitialized enables the forfeit dialog; GameOver clears it again.
        BattleInitialized?.Invoke();
        _battleInitialized = true;
    }

    public event System.Action BattleInitialized = () => { };

    /// <summary>
    /// A single support entry is reused for every support slot; otherwise entry i is used. The
    /// number of supports comes from the main blueprint, not from data.Supports.Count.
    /// </summary>
    public void InstantiateShips(bool isEnemy, ShipBuildData data, ModulesData modulesData)
    {
        int supportCount = _blueprintDatabase.GetBlueprint(data.Main.Blueprint).supportShipCount;

        ShipData GetData(int i) => data.Supports.Count == 1 ? data.Supports[0] : data.Supports[i];
        
        var main = InstantiateShip(data.Main, isEnemy, modulesData);
        if (data.Supports != null)
        {
            for (int i = 0; i < supportCount; i++)
            {
                InstantiateShip(GetData(i), isEnemy, modulesData, main);
            }
        }
    }

    /// <summary>
    /// Registers the ship in _allShips and in its side's live and startup lists; the list order
    /// follows call order.
    /// </summary>
    private Ship InstantiateShip(ShipData data, bool enemySide, ModulesData modulesData, Ship parent = null)
    {
        Ship ship = _shipService.InstantiateShip(ShipKind.Battle, !enemySide, modulesData, parent);

        ship.Side = enemySide ? BattleManager.EnemySide : BattleManager.FriendSide;
        ship.LoadData(data, ShipLoadState.Battle);

        _allShips.Add(ship);
        if (enemySide)
        {
            _enemies.Add(ship);
            _enemiesStartup.Add(ship);
        }
        else
        {
            _allies.Add(ship);
            _alliesStartup.Add(ship);
        }

        return ship;
    }

    /// <summary>
    /// Returns the category with the highest module share, or All when the top two shares are
    /// equal.
    /// </summary>
    private ModuleCategories GetFavoriteWeapon(Ship ship)
    {
        var list =
            ship.GetModuleDistributionData()
                .OrderByDescending(x => x.Value).ToList();
        
        return list[0].Value != list[1].Value ? list[0].Key : ModuleCategories.All;
    }

    /// <summary>
    /// The forfeit popup is closed before the _isGameOver guard, so a second call still dismisses
    /// it. A non-null reason locks the kill name against later LastDamageDone calls.
    /// </summary>
    private void GameOver(int losingSide, int lostShips, int destroyedShips, string reason = null)
    {
        _forfeitPopupOn = false;

        if (_forfeitPopup != null)
        {
            _forfeitPopup.Close();
            _forfeitPopup = null;
        }

        if (_isGameOver)
            return;
        
        _battleInitialized = false;

        if (reason != null)
        {
            _killingBlowName = reason;
            _destructionReasonLocked = true;
        }

        _isGameOver = true;
        
        _losingSide = losingSide;

        // True means the player won, because the enemy side lost.
        bool result = losingSide == EnemySide;

        EventManager.Send(new BattleEndedEvent(result, BattleType, BattleDuration,
            OriginalEnemyCount, _levelDiff, 
            destroyedShips, lostShips, default(MissionInfo)));

        _battleSpeedController.ResetSpeed();
        
        if(result)
          Utils.GamesService.GamesServiceManager.Instance.ReportScore("rating", _player.Rating, (bool result) => {
            Debug.Log(string.Format("Games Service Score Reported With Result : {0}", result));
          });
        
        _recorder.DetachEventListeners();
        _recorder.GameEnd(result);
        string replay = _recorder.GetReplay();

        // Missions, local enemies and faked first-time statistics skip server verification and
        // raise a zero-gain reward event at once, keeping the current rating. Practice leaves
        // without a reward. Class and Classic battles send the replay to the server, which is
        // expected to answer with a BattleRewardEvent.
        if (BattleType == BattleType.Mission
            || _serverManager.UseLocalEnemies || _firstTimeFlow.fakeStatistics)
        {
            EventManager.Send(new BattleRewardEvent { 
                                        SoftGain = 0, 
                                        ExperienceGain = 0, 
                                        Rating = _player.Rating});
        }
        else if (BattleType == BattleType.Practice)
        {
            ExitPractice();
        }
        else if (BattleType == BattleType.Class)
        {
            int currentSlot = _shipyard.CurrentActiveSlot;
            _serverManager.Send(new VerifyClassBattleRequest(replay, currentSlot, GetBattleEndContext()));
        }
        else
        {
            int currentSlot = _shipyard.CurrentActiveSlot;
            _serverManager.Send(new VerifyBattleRequest(replay, currentSlot));
        }

        // Each ship is told the battle is over even if it was already removed from the live lists.
        foreach (Ship ship in _allShips)
        {
            if (ship != null)
                ship.GameOver();
        }
    }

    /// <summary>
    /// After suddenStartTimer seconds the damage multiplier grows linearly. With an increase of 0.1
    /// per second, it reaches 2.0 ten seconds after the timer.
    /// </summary>
    void Update()
    {
        if (!_isGameOver)
        {
            BattleDuration += Time.deltaTime;

            if (BattleDuration >= _settings.suddenStartTimer)
                DamageMultiplier +=_settings.suddenDpsIncrease * Time.deltaTime;
        }
    }

    public bool OnEscapePressed()
    {
        return ShowForfeitDialog();
    }

    /// <summary>
    /// The dialog opens only for an initialized, running battle in the battle scene once the
    /// first-time flow is done. The return value tells the escape handler whether the key was used.
    /// Choosing Yes makes the player's side the loser.
    /// </summary>
    internal bool ShowForfeitDialog()
    {
        if (_battleInitialized && !_isGameOver && !_forfeitPopupOn
            && SceneUtils.IsCurrentScene(SceneName.BattleScene)
            && _firstTimeFlow.IsCompleted())
        {
            _forfeitPopupOn = true;
            _forfeitPopup = _popupManager.ShowYesNoPopup("%FORFEIT%", "%FORFEIT_REALLY%", "%YES%", "%NO%",
                () =>
                {
                    if (!_isGameOver && _forfeitPopupOn)
                    {
                        _killingBlowName = "Forfeit";
                        _killingModuleCategory = ModuleCategories.Engine;

                        Log("GameOver_Forfeit");

                        GameOver(BattleManager.FriendSide, _lostShips, _destroyedShips);
                    }
                }, () =>
                {
                    _forfeitPopupOn = false;
                });

            return true;
        }

        return false;
    }

    /// <summary>
    /// Cheater and error flags from the reward event override the recorded kill reason. A tip is
    /// shown only when the player lost.
    /// </summary>
    void OnBattleReward(BattleRewardEvent e)
    {
        string killingBlow;

        if (e.Cheater)
            killingBlow = "Cheater";
        else if (e.Error)
            killingBlow = "Error";
        else
            killingBlow = _killingBlowName;

        string tip = _losingSide == BattleManager.FriendSide ? NonPersistentSingleton<TipManager>.Instance.GetTip(_killingModuleCategory) : string.Empty;

        var flowData = _firstTimeFlow.data;
        var mission = BattleType == BattleType.Mission;
        var stats = new BattleStats
        {
            Victory = _losingSide != BattleManager.FriendSide,
            OpponentName = EnemyName,
            KillBlow = killingBlow,
            OldPlayerLevel = _player.PlayerLevel,
            OldPlayerExperience = _player.PlayerExperience,
            OldPlayerRating = _player.Rating,
            NewPlayerRating = e.Rating,
            EnemyRating = e.EnemyRating,
            Tip = tip,
            IsMission = mission,
        };

        // Faked first-time results replace the event's gains with fixed flow values and add to the
        // flow's fake currency counters.
        if (flowData.fakeBattleResults)
        {
            stats.ExperienceGained = flowData.battleExpGain;
            stats.SoftGained = flowData.battleSoftGain;
            _firstTimeFlow.fakeHard += flowData.battleHardGain;
            _firstTimeFlow.fakeSoft += flowData.battleSoftGain;
 
        }
        else
        {
            stats.ExperienceGained = e.ExperienceGain;
            stats.SoftGained = e.SoftGain;
        }

        NonPersistentSingleton<BattleResultPopup>.Instance.SetStats(stats);

        // Completes the campaign mission only for real results of a Mission battle.
        if (!flowData.fakeBattleResults & mission)
        {
            _campaignService.CompleteMission(BattleSlot, stats.Victory);
        }

        if (stats.NewPlayerRating != stats.OldPlayerRating)
        {
            EventManager.Send(new RatingChangedEvent { Rating = e.Rating });
            _player.Rating = e.Rating;
        }

        _player.SoftCurrency += stats.SoftGained;
        
        // Fake leveling: reaching the next level's requirement raises the fake level and resets
        // fake experience to 0. Otherwise only the fixed flow gain is added.
        if( flowData.fakeBattleResults) 
        {  
            var reqExp = _playerService.NextLevelExpRequirement;
            if(stats.OldPlayerExperience + stats.ExperienceGained >=  reqExp)
            {
                _firstTimeFlow.fakeLevel++;
                _firstTimeFlow.fakeExperience = 0;
            }
            else
            {
                _firstTimeFlow.fakeExperience += flowData.battleExpGain;
            }
        }
        else
        {
            _playerService.AddExperience(stats.ExperienceGained, false);
        } 
        
        if (BattleType == BattleType.Classic)
        {
            TrackerManager trackerManager = BehaviourSingleton<TrackerManager>.Instance;

            trackerManager.PrepareEvent(TrackEventName.TE_BattleArenaEnd);

            // Startup lists are used because the live lists may no longer hold the main ships.
            var main = _alliesStartup[0];
            var weaponFavoriteMain = GetFavoriteWeapon(main);
            trackerManager.AddEventAttribute("WeaponsMy", weaponFavoriteMain.ToString());
            trackerManager.AddEventAttribute("ShipMy", main.BlueprintId);

            var enemy = _enemiesStartup[0];
            var weaponFavoriteEnemy = GetFavoriteWeapon(enemy);
            trackerManager.AddEventAttribute("WeaponsEnemy", weaponFavoriteEnemy.ToString());
            trackerManager.AddEventAttribute("ShipEnemy", enemy.BlueprintId);

            trackerManager.AddEventAttribute("Result", _losingSide == BattleManager.EnemySide ? "Win" : "Lose");
            trackerManager.AddEventAttribute("RewardCredits", stats.SoftGained);
            trackerManager.AddEventAttribute("RewardExp", (float)stats.ExperienceGained);
            trackerManager.AddCurrentLevel(stats.OldPlayerLevel);

            trackerManager.FlushPreparedEvent();

            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyAccrual(stats.SoftGained, 0);
        }
    }

    public void ExitPractice()
    {
        DestroyShips();
        
        EventManager.Attach<TimersLoadedEvent>(TimersAfterPractice);
        _serverManager.FetchTimers();
    }

    /// <summary>
    /// Closes the doors and aborts any mission, then waits for the timers fetch before changing to
    /// the player menu. The handler is declared before assignment so the lambda can detach itself.
    /// </summary>
    internal void ExitBattle(System.Action onDoorClose = null)
    {
        Doors.Instance.Close();
        DestroyShips();
        _campaignService.AbortMission();
        System.Action<TimersLoadedEvent> onTimersLoaded = null;
        onTimersLoaded = (e) => 
                                {
                                    EventManager.Detach<TimersLoadedEvent>(onTimersLoaded);
                                    Doors.Instance.CloseAndChangeScene(SceneName.PlayerMenu, onDoorClose);
                                };
        EventManager.Attach<TimersLoadedEvent>(onTimersLoaded);
        _serverManager.FetchTimers();
    }
    
    /// <summary>
    /// Detaches itself, then returns to the player menu with the battle slot opened.
    /// </summary>
    public void TimersAfterPractice(TimersLoadedEvent e)
    {
        EventManager.Detach<TimersLoadedEvent>(TimersAfterPractice);
        Doors.Instance.CloseChangeAndOpenSlot(SceneName.PlayerMenu, BattleSlot); 
    }

    private void DestroyShips()
    {
        foreach (Ship ship in _allShips)
        {
            if (ship != null)
                Destroy(ship.gameObject);
        }
    }

    /// <summary>
    /// Restarts through the normal entry path for the same slot: a mission when one is active,
    /// otherwise a Classic battle, since GoToBattle is called without isPractice.
    /// </summary>
    public void RestartBattle()
    {
        DestroyShips();
        
        if (_campaignService.CurrentMission != null)
        {
            GoToBattleMission(BattleSlot);
        }
        else
        {
            GoToBattle(BattleSlot);
        }
    }

    /// <summary>
    /// Counts the loss for the right side, then removes the ship from both live lists and refreshes
    /// every survivor's targets. Only the loss of a main, non-support ship ends the battle, and
    /// that ship's side loses.
    /// </summary>
    public void ShipDestroyed(Ship ship)
    {
        if (ship.Side == BattleManager.EnemySide)
        {
            _destroyedShips++;
            EventManager.Send(new ShipDestroyedEvent());
        }
        else if (ship.Side == BattleManager.FriendSide)
        {
            _lostShips++;
            EventManager.Send(new ShipLostEvent());
        }

        _enemies.Remove(ship);
        _allies.Remove(ship);

        for (int i = 0; i < _enemies.Count; i++)
            _enemies[i].SetEnemies(_allies);

        for (int i = 0; i < _allies.Count; i++)
            _allies[i].SetEnemies(_enemies);

        if (!ship.IsSupport && !_isGameOver)
        {
            Log("GameOver_ShipDestroyed");

            GameOver(ship.Side, _lostShips, _destroyedShips, _killingBlowName);
        }
    }

    /// <summary>
    /// When the last gunned ship of a side loses its guns, that side loses, and its remaining live
    /// ships are counted as destroyed or lost. They are then made to explode, iterating over a copy
    /// so removals from the live lists cannot break the loop.
    /// </summary>
    public void GunsDestroyed(Ship ship)
    {
        if (_isGameOver)
            return;

        if (ship.Side == BattleManager.EnemySide)
        {
            _gunnedEnemyShips--;
            if ( _gunnedEnemyShips == 0)
            {
                Log("GameOver_GunsDestroyedEnemy");

                GameOver(BattleManager.EnemySide, _lostShips,
                    _destroyedShips + _enemies.Count,
                    "Guns destroyed");

                foreach (Ship enemyShip in _enemies.ToList())
                {
                    if (enemyShip != null)
                        enemyShip.ImminentExplode();
                }
            }

        }
        else
        {
            _gunnedPlayerShips--;
            if (_gunnedPlayerShips == 0)
            {
                Log("GameOver_GunsDestroyedPlayer");
                GameOver(BattleManager.FriendSide, _lostShips + _allies.Count,
                    _destroyedShips,
                    "Guns destroyed");

                foreach (Ship friendlyShip in _allies.ToList())
                {
                    if (friendlyShip != null)
                        friendlyShip.ImminentExplode();
                }

            }
        }
    }

    /// <summary>
    /// Only records the battle type and slot and changes scene; the battle itself starts later from
    /// a StartBattleEvent.
    /// </summary>
    public void GoToBattle(int slot, bool isPractice = false)
    {
        BattleType = isPractice?BattleType.Practice : BattleType.Classic;
        BattleSlot = slot;
        Doors.Instance.CloseAndChangeScene(SceneName.RerollScene);
    }

    public void GoToBattleMission(int slot)
    {
        BattleType = BattleType.Mission;
        BattleSlot = slot;
        Doors.Instance.CloseAndChangeScene(SceneName.PrepareMission);
    }
    
    /// <summary>
    /// Only closes the doors, with no scene change.
    /// </summary>
    public void GoToClassBattle(int slot)
    {
        BattleType = BattleType.Class;
        BattleSlot = slot;
        Doors.Instance.Close();
    }

    public int BattleSlot { get; private set; }

    public BattleType BattleType { get; private set; }

    /// <summary>
    /// Remembers the last damaging module as the kill reason until a reason is locked.
    /// </summary>
    internal void LastDamageDone(Module module)
    {
        if (!_destructionReasonLocked)
        {
            _killingModuleCategory = module.Category;
            _killingBlowName = module.ModuleName;
        }
    }

    public float DamageMultiplier { get; private set; } = 1f;

    /// <summary>
    /// Builds the verification context from the startup main ships; the outcome is a victory when
    /// the player's side was not the loser.
    /// </summary>
    private BattleEndContext GetBattleEndContext()
    {
        var main = _alliesStartup[0];
        var enemy = _enemiesStartup[0];
        return new BattleEndContext(_losingSide != BattleManager.FriendSide, EnemyName, _killingBlowName,
            main.Blueprint, enemy.Blueprint, _killingModuleCategory,
            GetFavoriteWeapon(main), GetFavoriteWeapon(enemy));
    }
}
