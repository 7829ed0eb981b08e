/*
 * Shows the class battle option for the current shipyard slot: whether player level locks it, how
 * many free battles remain, and the paid price once they run out. The battle button uses a free
 * battle if one is left, otherwise buys one with soft currency, and both paths check rating before
 * BattleManager starts the battle and the prepare menu is enabled. OnEnterSelection rebuilds the
 * display on entry and again whenever class battle data changes while enabled. It hides the slot's
 * ships, which BattleSelectionUi shows again on exit.
 */
using System.Collections;
using DG.Tweening;
using Extensions;
using UI.Battle;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.BattleSelection
{
    public class BattleSelectionClassUi : ModeSelectionView
    {
        [SerializeField] private Button _button = null;
        [SerializeField] private Button _infoButton;
        [SerializeField] private BattleSelectionItem _classItem = default;
        [SerializeField] private Text _className = default;
        [SerializeField] private Text _lockedByLevelText = null;
        [SerializeField] private Text _outOfFreeBattlesText;
        [SerializeField] private Text _freeBattlesCount;
        [SerializeField] private Text _priceText;
        [SerializeField] private ClassBattlePrepareMenu _classBattlePrepare = default;
        [SerializeField] private GameObject _freeBattleState;
        [SerializeField] private GameObject _paidBattleState;

        [Inject] private readonly MatchmakingService _matchmakingService = null;
        [Inject] private readonly ExchangeService _exchangeService = null;
        [Inject] private readonly BattleManager _battleManager = null;
        [Inject] private readonly PopupManager _popupManager = null;
        
        [Inject] private readonly ShipyardUI _shipyardUi = null;
        [Inject] private readonly Utils.Localization.Localizer _localizer = null;
        [Inject] private readonly Data.PlayerData _player = null;
        [Inject] private readonly Settings _settings;

        private Coroutine _timeCoroutine = null;

        private void Awake()
        {
            _button.onClick.AddListener(OnBattleClick);
            _infoButton.onClick.AddListener(OnInfoClick);
        }

        private void OnEnable()
        {
            _player.ClassBattleDataChanged += OnDataChanged;
        }

        private void OnDisable()
        {
            _player.ClassBattleDataChanged -= OnDataChanged;
        }

        private void OnDataChanged(Data.Matchmaking.ClassBattleData e)
        {
            OnEnterSelection();
        }

        private void OnBattleClick()
        {
            // Clicks while this view is not the active mode are ignored.
            if (IsActive == false)
            {
                return;
            }
            var slot = _shipyardUi.CurrentSlot;

            if (_matchmakingService.HasFreeBattles(slot))
            {
                CheckRatingBeforeBattle();
            }
            else
            {
                var price = _matchmakingService.GetPaidBattlePrice(slot);
                // The rest of the flow runs inside the callback given to TryBuyForSoft, not
                // directly after this call.
                _exchangeService.TryBuyForSoft(price, (f) => CheckRatingBeforeBattle());
            }
        }

        private void OnInfoClick()
        {
            _popupManager.CreatePopup<ClassBattlesInfoPopup>();
        }

        private void CheckRatingBeforeBattle()
        {
            // When rating falls short, the popup shows the current value in red and the required
            // one in green, and no battle starts.
            if (_matchmakingService.IsRatingEnoughForClassBattles(out var current, out var required))
            {
                GoToClassBattle();
            }
            else
            {
                var colorCurrent = StringUtil.GetColoredString(current, Color.red);
                var colorRequired = StringUtil.GetColoredString(required, Color.green);
                var message = _localizer.Convert("%CLASS_BATTLES_LOW_RATING%", colorCurrent, colorRequired);
                _popupManager.ShowMessage(message);
            }
        }

        private void GoToClassBattle()
        {
            _battleManager.GoToClassBattle(_shipyardUi.CurrentSlot.Index);
            // The prepare menu is enabled only after the battle request has been passed to
            // BattleManager.
            _classBattlePrepare.enabled = true;
        }

        public override void OnEnterSelection()
        {
            var slot = _shipyardUi.CurrentSlot;

            // Ships stay hidden while this view is shown; OnExitBattleSelection in
            // BattleSelectionUi turns them back on.
            slot.SetShipsVisibility(false);
            
            _className.text = _shipyardUi.GetCurrentShip().Blueprint.GetLocalizedClassName(false);
            var icon = slot.Main.Blueprint.Icon;
            _classItem.SetSprite(icon, _settings.VisualSettings.Ship.IconMainColor);

            var isLockedByLevel = _player.PlayerLevel < _settings.ClassBattles.RequiredLevel;
            _classItem.SetLockState(isLockedByLevel);
            _lockedByLevelText.enabled = isLockedByLevel;
            _button.gameObject.SetActive(!isLockedByLevel);

            // The tuple is (free battles left, maximum), shown as for example "2/3".
            var freeBattles = _matchmakingService.GetFreeBattlesLeft(slot.Class);
            var freeBattlesLeft = freeBattles.Item1;
            var max = freeBattles.Item2;
            _freeBattlesCount.text = $"{freeBattlesLeft}/{max}";
            
            var freeBattleAvailable = freeBattlesLeft > 0;
            // The price and out-of-free-battles text appear only when the mode is unlocked and no
            // free battles remain; a locked mode hides that text.
            if (isLockedByLevel == false && freeBattleAvailable == false)
            {
                _priceText.text = _matchmakingService.GetPaidBattlePrice(slot).ToString();
                _outOfFreeBattlesText.enabled = true;
            }
            else
            {
                _outOfFreeBattlesText.enabled = false;
            }

            // The free and paid states switch on remaining free battles alone, even while the mode
            // is locked by level.
            _freeBattleState.SetActive(freeBattleAvailable);
            _paidBattleState.SetActive(!freeBattleAvailable);
            
            if (isLockedByLevel)
            {
                var coloredLevel = StringUtil.GetColoredString(_settings.ClassBattles.RequiredLevel, Color.red);
                _lockedByLevelText.text = _localizer.Convert("%CLASS_BATTLES_LOCKED_LEVEL%", coloredLevel);
            }
        }

        /// <summary>
        /// Lets a coroutine wait until the battle button is clicked.
        /// </summary>
        public IEnumerator WaitForButtonClick()
        {
            yield return _button.onClick.WaitForEvent();
        }
    }
}
