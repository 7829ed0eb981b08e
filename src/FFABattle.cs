/*
 * Plays a timed presentation of a free-for-all battle whose outcome comes from the server manager,
 * followed by a reward screen. Enabling the object starts AnimateBattle, which clears the previous
 * run, waits for results, puts the player's fleet first and fills each fleet view. It then draws
 * attack icons between fleets, reveals destroyed ships in random order, and only then makes the
 * rewards button interactable. ShowRewards runs AnimateResults, which lists kills and losses,
 * removes lost ships from player data and credits currency and experience. Fleet index i lines up
 * across replays, fleet views, names, colours and icon containers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UI.FFA;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class FFABattle : MonoBehaviour, UI.IEscapeHandler
{
    /// <summary>
    /// Indexed by fleet position after sorting. AnimateBattle reads indices 0 to 4 for flags and
    /// one per replay for attack icons.
    /// </summary>
    [SerializeField]
    Color[] m_teamColors;

    [SerializeField]
    GameObject m_battleUI;

    [SerializeField]
    GameObject m_pickTargets;

    [SerializeField]
    GameObject m_rewardsUI;

    [SerializeField]
    GameObject m_perfectKills;

    [SerializeField]
    GameObject m_perfectLosses;

    [SerializeField]
    Text m_pickTargetsText;

    [SerializeField]
    FFAFleetView[] m_fleetViews;

    [SerializeField]
    Text[] m_fleetNames;

    [SerializeField]
    RectTransform m_killsContainer;

    [SerializeField]
    RectTransform m_lossesContainer;

    [SerializeField]
    RectTransform[] m_fleetIconContainers;

    [SerializeField]
    private FFASlotTemplate _slotTemplate;

    [SerializeField]
    GameObject m_hardRewardContainer;

    [SerializeField]
    GameObject m_xpRewardContainer;

    [SerializeField]
    Text m_hardRewardText;

    [SerializeField]
    Button m_rewardsButton;

    [SerializeField]
    Button m_seenRewardsButton;

    [SerializeField]
    Image m_attackIconTemplate;

    [SerializeField]
    UI.ExperienceCounter m_experienceCounter;

    [SerializeField]
    FFABattleLocales locales;

    [SerializeField]
    FFABattleFormats formats;

    [Inject]
    private readonly UI.PlayerMenu _playerMenu;

    [Inject]
    private readonly Utils.Localization.Localizer _localizer;

    [Inject]
    private readonly Data.PlayerData _playerData;

    [Inject]
    private readonly PlayerService _playerService;

    [Inject]
    private readonly Settings _settings;

    [Inject]
    private readonly Data.BlueprintDatabase _blueprintDatabase;

    [Inject]
    private readonly ServerManager _serverManager;

    /// <summary>
    /// Filled by AnimateBattle and read by AnimateResults. Clear replaces both at the start of each
    /// battle.
    /// </summary>
    private List<string> _playerLosses = new List<string>();
    private List<string> _playerKills = new List<string>();

    void Awake()
    {
        // Returns to the FFA tab of the player menu.
        m_seenRewardsButton.onClick.AddListener(delegate
        {
            _playerMenu.Switch(UI.PlayerMenuTabType.Ffa);
        });
    }

    public void OnEnable()
    {
        StartCoroutine(AnimateBattle());
    }

    IEnumerator AnimateBattle()
    {
        Clear();

        m_rewardsButton.interactable = false;

        m_pickTargets.gameObject.SetActive(true);
        m_battleUI.gameObject.SetActive(true);
        m_rewardsUI.gameObject.SetActive(false);

        // Tints the Flag child of the first five fleet containers, so at least five containers and
        // colours are needed whatever the replay count.
        for (int i = 0; i < 5; i++)
        {
            m_fleetIconContainers[i].Find("Flag").GetComponent<Image>().color = m_teamColors[i];
        }

        m_pickTargetsText.text = _localizer.Convert(locales.ffaPreBattleId);

        // Polls once per frame until the server manager reports results.
        while (!_serverManager.FfaBattleResultsReceived)
        {
            yield return null;
        }

        yield return new WaitForSeconds(0.5f);

        FFADataTorlevik data = _serverManager.FfaBattleResultData;

        // Moves the local player's replay to index 0, so fleet view, label, colour and container 0
        // show the player's own fleet. That index also decides which losses go into _playerLosses
        // below.
        data.replay.Sort(PlayerFirstSort);

        foreach (FFADataTorlevik.FFAReplayTorlevik replay in data.replay)
        {
            // Orders each fleet's ships by blueprint requiredLevel, highest first, so that ship
            // lands in slot 0, which FFAFleetView marks with its own destroyed icon.
            replay.ships.Sort(CommanderFirstSort);
        }

        // The player's fleet keeps its existing name label; only opponents get the formatted name.
        SetFleetData(0, data.replay[0], false);

        m_pickTargetsText.text = _localizer.Convert(locales.ffaPreBattleOpponentId);

        for (int i = 1; i < data.replay.Count; i++)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));

            // Shows progress such as "2/4" when there are five replays, counting opponents only.
            m_pickTargetsText.text = _localizer.Convert(locales.ffaPreBattleOpponentId) + "\n" + i + "/" + (data.replay.Count - 1);

            SetFleetData(i, data.replay[i]);
        }

        yield return new WaitForSeconds(1f);

        m_pickTargets.gameObject.SetActive(true);
        m_pickTargetsText.text = _localizer.Convert(locales.ffaMessageWaitId);
        yield return new WaitForSeconds(2f);
        m_pickTargetsText.text = _localizer.Convert(locales.ffaMessageChooseId);
        yield return new WaitForSeconds(2f);
        m_pickTargets.gameObject.SetActive(false);
        yield return new WaitForSeconds(1.5f);

        // For each attacker i, finds the fleet j whose nickname equals i's target and drops an
        // attack icon in the attacker's colour into j's container. The first match wins, and a
        // target with no matching nickname gets no icon.
        for (int i = 0; i < data.replay.Count; i++)
        {
            FFADataTorlevik.FFAReplayTorlevik replay = data.replay[i];

            for (int j = 0; j < data.replay.Count; j++)
            {
                if (data.replay[j].nickname.Equals(replay.target))
                {
                    Image attackIcon = Instantiate(m_attackIconTemplate);
                    attackIcon.gameObject.SetActive(true);
                    attackIcon.color = m_teamColors[i];
                    attackIcon.transform.SetParent(m_fleetIconContainers[j], false);
                    break;
                }
            }

            yield return new WaitForSeconds(0.6f);
        }

        yield return new WaitForSeconds(1.5f);

        m_pickTargets.gameObject.SetActive(true);
        m_pickTargetsText.text = _localizer.Convert(locales.ffaMessageLockedId);
        Color fontColor = m_pickTargetsText.color;
        // Tweens the text to white and back over 0.5 s each, waiting for each tween to complete
        // before moving on.
        yield return m_pickTargetsText.DOColor(new Color(1, 1, 1), 0.5f).Play().WaitForCompletion();
        yield return m_pickTargetsText.DOColor(fontColor, 0.5f).Play().WaitForCompletion();

        yield return new WaitForSeconds(1.5f);

        m_pickTargetsText.text = _localizer.Convert(locales.ffaMessageEngageId);
        yield return new WaitForSeconds(2f);
        m_pickTargets.gameObject.SetActive(false);

        yield return new WaitForSeconds(1.5f);

        // Takes the server's list of ship names destroyed by the player as it is; AnimateResults
        // shows these as kills.
        _playerKills = data.destroyedByPlayer;

        // creating a list of all ship destruction events, with links back to the correct
        // FFA Fleet View
        List<ShipDestroyedEvent> events = new List<ShipDestroyedEvent>();

        // Only ships that are not alive become events. Dead ships in fleet 0 are also recorded as
        // the player's losses.
        for (int i = 0; i < data.replay.Count; i++)
        {
            for (int j = 0; j < data.replay[i].ships.Count; j++)
            {
                FFADataTorlevik.FFAShips ship = data.replay[i].ships[j];

                if (ship.alive)
                {
                    continue;
                }

                if (i == 0)
                {
                    _playerLosses.Add(ship.ship);
                }

                ShipDestroyedEvent evt = new ShipDestroyedEvent();

                evt.fleetIndex = i;
                // slot is the ship's index after CommanderFirstSort, matching the slot where
                // SetFleetData placed its icon.
                evt.slot = j;

                events.Add(evt);
            }
        }

        // spawn all the destroyed ship events in a random order
        while (events.Count > 0)
        {
            // Picks uniformly among the remaining events and removes that same instance, so every
            // destroyed ship is shown exactly once, 0.2 to 0.4 s apart.
            ShipDestroyedEvent evt = events[UnityEngine.Random.Range(0, events.Count)];
            m_fleetViews[evt.fleetIndex].ShowDestroyedIcon(evt.slot);
            events.Remove(evt);
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.2f, 0.4f));
        }

        yield return new WaitForSeconds(1f);

        m_pickTargets.gameObject.SetActive(true);
        m_pickTargetsText.text = _localizer.Convert(locales.ffaMessageBattleOverId);
        yield return new WaitForSeconds(3f);
        m_pickTargets.gameObject.SetActive(false);

        // Enabled only here, after every destruction has been revealed and both kill and loss
        // lists are complete.
        m_rewardsButton.interactable = true;

        // send battle analytics event
        TrackerManager analytics = BehaviourSingleton<TrackerManager>.Instance;

        analytics.PrepareEvent(TrackEventName.TE_BattleFleetEnd);
        analytics.AddEventAttribute("RewardCelestium", data.hardReward);
        analytics.AddEventAttribute("RewardExp", data.xpReward);
        analytics.AddCurrentLevel();
        analytics.FlushPreparedEvent();
    }

    void Clear()
    {
        // Fresh lists are assigned rather than cleared, so the server list that _playerKills last
        // referenced is left untouched.
        _playerKills = new List<string>();
        _playerLosses = new List<string>();

        // Index 0 is the player's label, which SetFleetData is never asked to write, so it is left
        // as it is.
        for (int i = 1; i < m_fleetNames.Length; i++)
        {
            m_fleetNames[i].text = "";
        }

        foreach (FFAFleetView view in m_fleetViews)
        {
            view.Clear();
        }

        foreach (RectTransform container in m_fleetIconContainers)
        {
            // Removes attack icons from earlier battles while keeping each container's Flag. Unity
            // defers Destroy to the end of the frame, so children stay in place while this loop
            // runs.
            foreach (Transform child in container)
            {
                if (child.name.Equals("Flag"))
                {
                    continue;
                }

                Destroy(child.gameObject);
            }
        }

        foreach (Transform child in m_killsContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in m_lossesContainer)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Switches from the battle panels to the reward panel and starts AnimateResults, which depends
    /// on the lists AnimateBattle has filled.
    /// </summary>
    public void ShowRewards()
    {
        EventManager.Send(new Events.BattleFlotillasEndedEvent());
        m_pickTargets.gameObject.SetActive(false);
        m_battleUI.gameObject.SetActive(false);
        m_rewardsUI.gameObject.SetActive(true);
        StartCoroutine(AnimateResults());
    }

    IEnumerator AnimateResults()
    {
        m_perfectKills.gameObject.SetActive(false);
        m_perfectLosses.gameObject.SetActive(false);

        m_seenRewardsButton.interactable = false;
        m_hardRewardContainer.SetActive(false);
        m_xpRewardContainer.SetActive(false);

        Color iconColor = _settings.VisualSettings.Ship.IconMainColor;

        foreach (string shipName in _playerKills)
        {
            FFASlotTemplate template = Instantiate(_slotTemplate, m_killsContainer);
            template.Icon.sprite = _blueprintDatabase.GetBlueprint(shipName).Icon;
            template.Icon.color = iconColor;
            yield return new WaitForSeconds(0.3f);
        }

        yield return new WaitForSeconds(0.5f);

        // The perfect-kills banner appears only when exactly nine kills are listed.
        if (_playerKills.Count == 9)
        {
            m_perfectKills.gameObject.SetActive(true);
            yield return new WaitForSeconds(1.5f);
        }

        foreach (string shipName in _playerLosses)
        {
            FFASlotTemplate template = Instantiate(_slotTemplate, m_lossesContainer);
            template.Icon.sprite = _blueprintDatabase.GetBlueprint(shipName).Icon;
            template.Icon.color = iconColor;
            // Each lost ship is also taken out of the player's FFA ships as it is displayed.
            _playerData.FfaShips.Remove(shipName);
            yield return new WaitForSeconds(0.3f);
        }

        yield return new WaitForSeconds(0.5f);

        if (_playerLosses.Count == 0)
        {
            m_perfectLosses.gameObject.SetActive(true);
            yield return new WaitForSeconds(1.5f);
        }

        FFADataTorlevik data = _serverManager.FfaBattleResultData;

        m_hardRewardText.text = data.hardReward.ToString();
        m_hardRewardContainer.SetActive(true);

        m_xpRewardContainer.SetActive(true);
        // The counter gets the experience and level from before the reward, and player data is
        // updated only after its animation, so the animation starts from the pre-reward values.
        m_experienceCounter.SetStats(data.xpReward,
            _playerData.PlayerExperience,
            _playerData.PlayerLevel);
        yield return m_experienceCounter.Animate();

        // Currency and experience are credited only when the sequence reaches this step, not when
        // results arrive.
        _playerData.HardCurrency += data.hardReward;
        BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyAccrual(0, data.hardReward, false);
        _playerService.AddExperience(data.xpReward, true);

        yield return new WaitForSeconds(0.5f);

        m_seenRewardsButton.interactable = true;
    }

    /// <summary>
    /// Returns -1 when x's blueprint has the higher requiredLevel and 1 otherwise, which gives
    /// descending level order.
    /// </summary>
    private int CommanderFirstSort(FFADataTorlevik.FFAShips x, FFADataTorlevik.FFAShips y)
    {
        if (_blueprintDatabase.GetBlueprint(x.ship).requiredLevel >
            _blueprintDatabase.GetBlueprint(y.ship).requiredLevel)
        {
            return -1;
        }

        return 1;
    }

    /// <summary>
    /// Puts the replay whose nickname equals the local player's before the others; all other pairs
    /// compare as equal.
    /// </summary>
    private int PlayerFirstSort(FFADataTorlevik.FFAReplayTorlevik x, FFADataTorlevik.FFAReplayTorlevik y)
    {
        if (x.nickname.Equals(_playerData.Nickname))
        {
            return -1;
        }
        else if (y.nickname.Equals(_playerData.Nickname))
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Fills one fleet view's slots in the order of replay.ships, so slot i takes the icon of ship
    /// i. When setName is true, the label is the nickname followed by a space and the localized
    /// enemy-fleet text, using the default format.
    /// </summary>
    private void SetFleetData(int fleetIndex, FFADataTorlevik.FFAReplayTorlevik replay, bool setName = true)
    {
        if (setName)
        {
            m_fleetNames[fleetIndex].text =
                $"{string.Format(formats.ffaEnemyFleetFormat, replay.nickname, _localizer.Convert(locales.ffaEnemyFleetId))}";
        }

        Color iconColor = _settings.VisualSettings.Ship.IconMainColor;
        int i = 0;

        foreach (FFADataTorlevik.FFAShips ship in replay.ships)
        {
            Data.Blueprint bp = _blueprintDatabase.GetBlueprint(ship.ship);
            m_fleetViews[fleetIndex].SetSlotIcon(i, bp.Icon, iconColor);
            i++;
        }
    }

    /// <summary>
    /// Reports whether this view is active in the hierarchy and has no other effect.
    /// </summary>
    public bool OnEscapePressed()
    {
        return gameObject.activeInHierarchy;
    }

    bool UI.IEscapeHandler.isActiveAndEnabled => isActiveAndEnabled;

    /// <summary>
    /// One destroyed ship: fleetIndex selects the fleet view and slot selects the icon within it.
    /// </summary>
    private class ShipDestroyedEvent
    {
        public int fleetIndex;
        public int slot;
    }

    /// <summary>
    /// Localization keys passed to Localizer.Convert. They are serialized, so the inspector can
    /// override the defaults.
    /// </summary>
    [Serializable]
    private class FFABattleLocales
    {
        public string ffaPreBattleId = "%FFA_PRE_BATTLE%";
        public string ffaPreBattleOpponentId = "%FFA_PRE_BATTLE_OPPONENT%";
        public string ffaMessageWaitId = "%FFA_MESSAGE_WAIT%";
        public string ffaMessageChooseId = "%FFA_MESSAGE_CHOOSE%";
        public string ffaMessageLockedId = "%FFA_MESSAGE_LOCKED%";
        public string ffaMessageEngageId = "%FFA_MESSAGE_ENGAGE%";
        public string ffaMessageBattleOverId = "%FFA_MESSAGE_BATTLE_OVER%";
        public string ffaEnemyFleetId = "%FFA_ENEMY_FLEET%";
    }

    /// <summary>
    /// string.Format pattern for opponent fleet labels, where {0} is the nickname and {1} the
    /// localized enemy-fleet text.
    /// </summary>
    [Serializable]
    private class FFABattleFormats
    {
        public string ffaEnemyFleetFormat = "{0} {1}";
    }
}
