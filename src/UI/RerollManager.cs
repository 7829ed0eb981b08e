/*
 * Runs the pre-battle opponent screen. After the first-time flow, Start asks the server for an
 * opponent. When EnemyShipLoaded arrives, the opponent is shown and the battle starts: at once in
 * practice, otherwise when fight is pressed or the countdown ends. Players can reroll for another
 * opponent by paying hard currency, by watching an ad or for free, and each reroll is counted and
 * sent to analytics. During the first-time flow the screen is skipped and the battle starts at
 * once against a serialized ship from the flow.
 */
namespace UI
{
    using Events;
    using Data;
    using Reroll;
    using Utils;

    using System;

    using UnityEngine;
    using UnityEngine.UI;

    using Zenject;


    public class RerollManager : NonPersistentSingleton<RerollManager>
    {
        /// <summary>
        /// Raised with the reroll price each time a non-practice opponent has been shown.
        /// </summary>
        public event Action<int> EnemyShipReadyForBattle = price => { };
        
        [SerializeField] PreBattleEnemyView _enemyView = default;
        [SerializeField] Text _enemyRatingText = default;
        [SerializeField] GameObject _loadingGraphic = default;
        [SerializeField] Button _fightButton = default;
        [SerializeField] float _countDownAmount = 10;
        /// <summary>
        /// Keeps StartBattle from sending more than one StartBattleEvent, for example from both the
        /// fight button and the countdown.
        /// </summary>
        bool _canStartBattle = true;

        [Inject] readonly VisualSettings _visualSettings = default;
        [Inject] readonly FirstTimeFlow _firstTimeFlow = default;
        [Inject] readonly BattleManager _battleManager = default;
        [Inject] readonly ServerManager _serverManager = default;
        [Inject] readonly PlayerData _playerData = default;
        [Inject] readonly Shipyard _shipyard = default;

        int _rerollPrice;

        OpponentData _playerOpponentData;
        OpponentData _enemyOpponentData;

        private int _battleSlot;
        private bool _isPracticeMatch;

        int _rerolls;
        TrackerManager TrackerManager => TrackerManager.Instance;
        public float CountDownAmount => _countDownAmount;

        void Start()
        {
            _fightButton.targetGraphic.color = _visualSettings.Reroll.FightColor;
            _fightButton.onClick.AddListener(StartBattle);
            EventManager.Attach<EnemyShipLoaded>(OnEnemyShipLoaded);
            _rerolls = 0;
            _battleSlot = _battleManager.BattleSlot;
            _isPracticeMatch = _battleManager.BattleType == global::Battle.BattleType.Practice;
            if (_firstTimeFlow.IsAfterFlow())
            {
                // The first fetch is not counted as a reroll, skips the currency check and sends
                // no analytics.
                Reroll(true);
                Utils.ReplayRecord.ReplayRecordManager.Instance.Init();
            }
            else
            {
                // First-time-flow battle: the player's slot data, with the current modules,
                // against the ship given by the flow.
                var playerData = _shipyard.GetSlotData(_battleSlot).GetOpponentData();
                playerData.ModulesData = _playerData.ModulesData;
                var enemyData = Serializer.CustomSerializer.Deserialize<OpponentData>(_firstTimeFlow.GetBattleShip());
                
                EventManager.Send(new StartBattleEvent
                {
                    PlayerData = playerData,
                    EnemyData = enemyData
                });
            }
        }

        void OnDestroy()
        {
            EventManager.Detach<EnemyShipLoaded>(OnEnemyShipLoaded);
        }

        /// <summary>
        /// Stores both sides' data for StartBattle, sets the shown rating and enemy view, and makes
        /// fight pressable again.
        /// </summary>
        void OnEnemyShipLoaded(EnemyShipLoaded e)
        {
            _loadingGraphic.SetActive(false);
            
            var index = _battleManager.BattleSlot;
            _playerOpponentData = _shipyard.GetSlotData(index).GetOpponentData();
            _playerOpponentData.ModulesData = _playerData.ModulesData;
            _enemyOpponentData = e.EnemyData;
            _rerollPrice = e.RerollPrice;
            _enemyRatingText.text = e.Rating.ToString();
            _enemyView.SetEnemy(_enemyOpponentData, "");
            _fightButton.interactable = true;

            if (_isPracticeMatch)
            {
                // Practice skips the doors, the reroll event and the countdown.
                StartBattle();
            }
            else
            {
                Doors.Instance.Open();
                EnemyShipReadyForBattle(e.RerollPrice);
                // When the countdown of CountDownAmount ends, it calls StartBattle.
                RerollTimer.Instance.Run(CountDownAmount, StartBattle);
            }
        }

        void StartBattle()
        {
            if (_canStartBattle) EventManager.Send(new StartBattleEvent
            {
                EnemyData = _enemyOpponentData,
                PlayerData = _playerOpponentData,
                Rerolls = _rerolls
            });
            _canStartBattle = false;
        }

        /// <summary>
        /// A reroll is refused when hard currency is below the price; only ad rerolls and the first
        /// fetch skip this check. With price 20 and 15 hard currency, nothing is fetched or
        /// counted.
        /// </summary>
        internal void Reroll(bool isFirst = false, bool forAd = false, bool free = false)
        {
            if(!forAd && _playerData.HardCurrency < _rerollPrice && !isFirst)
            {
                return;
            }
            if (!isFirst) _rerolls++;
            _serverManager.FetchBattle(_battleSlot, _isPracticeMatch, !isFirst, forAd, free);

            // Fight stays disabled and the loading graphic stays up until the next
            // EnemyShipLoaded.
            _fightButton.interactable = false;
            _loadingGraphic.SetActive(true);
            
            // Resets the countdown with CountDownAmount while the new opponent loads.
            RerollTimer.Instance.ResetTimer(CountDownAmount);
            if (!isFirst)
            {
                SendAnalytics(forAd, free);
            }
        }

        void SendAnalytics(bool forAd, bool free)
        {
            // Any missing part of the chain gives null, and then no EnemyShip attribute is added.
            var enemyShip = _enemyOpponentData?.Ship?.Main?.Blueprint;
            TrackerManager.EventBuilder builder;
            if (forAd)
            {
                builder = TrackerManager.Create(TrackEventName.TE_RerollVideo);
            }
            else if (free)
            {
                builder = TrackerManager.Create(TrackEventName.TE_RerollFree);
            }
            else
            {
                builder = TrackerManager.Create(TrackEventName.TE_RerollCelestium)
                    .AddAttribute("CelestiumCost", _rerollPrice)
                    .AddCurrentLevel();

                // The tag includes the running reroll count, so the second reroll is reported as
                // RerollCelestium2.
                AnalyticsManager.Instance.TrackCurrencyUse("Reroll", _rerollPrice, 0, "RerollCelestium" + _rerolls, false);
            }

            if (!string.IsNullOrEmpty(enemyShip))
                builder.AddAttribute("EnemyShip", enemyShip);
            builder.Flush();
        }
    }
}
