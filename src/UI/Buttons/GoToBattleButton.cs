/*
 * A battle button whose interactability follows the first-time flow, the current slot's ready
 * status and its repair need. While enabled, it reruns CheckState on flow changes and shipyard
 * events, and once on enable. A click rechecks the state, then either opens the battle selection
 * tab (at or above the class battles preview level) or starts a battle directly.
 */
using System.Collections;
using Data;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Buttons
{
    [RequireComponent(typeof(Button))]
    public class GoToBattleButton : MonoBehaviour
    {
        [Inject] private ShipyardUI _shipyardUI;
        [Inject] private Shipyard _shipyard;
        [Inject] private FirstTimeFlow _firstTimeFlow;
        [Inject] private PopupManager _popupManager;
        [Inject] private PlayerData _playerData;
        [Inject] private Settings _settings;

        private Button _button;
        private IEnumerator _delayedClick;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(OnClick);
        }

        private void OnEnable()
        {
            _firstTimeFlow.StateChanged += OnFlowStateChanged;
            EventManager.Attach<Events.ShipyardSlotActivated>(OnChanged);
            EventManager.Attach<Events.ShipRepairTimeEnded>(OnShipRepairTimeEnded);
            EventManager.Attach<ShipUpgradeEvent>(OnChanged);
            CheckState();   
        }

        private void OnDisable()
        {
            _firstTimeFlow.StateChanged -= OnFlowStateChanged;
            EventManager.Detach<Events.ShipyardSlotActivated>(OnChanged);
            EventManager.Detach<Events.ShipRepairTimeEnded>(OnShipRepairTimeEnded);
            EventManager.Detach<ShipUpgradeEvent>(OnChanged);
        }

        private void OnFlowStateChanged(FlowState state)
        {
            CheckState();
        }

        private void OnShipRepairTimeEnded(Events.ShipRepairTimeEnded e)
        {
            // Repair timers of other slots are ignored; only the active slot affects this button.
            if (e.Slot == _shipyard.CurrentActiveSlot)
            {
                CheckState();
            }
        }

        private void OnChanged(EventManager.IEvent e)
        {
            CheckState();
        }

        /// <summary>
        /// Checks run in order: flow flag, slot ready status, repair. The first failure disables
        /// the button, and only passing all three enables it.
        /// </summary>
        private void CheckState()
        {
            if (!_firstTimeFlow.data.isBattleButtonInteractable)
            {
                _button.interactable = false;

                return;
            }

            if (_shipyard.CurrentShipReadyStatus != Shipyard.SlotReadyStatus.Ready)
            {
                _button.interactable = false;

                return;
            }

            if (_shipyard.IsRepairRequired())
            {
                _button.interactable = false;

                return;
            }

            _button.interactable = true;
        }

        private void OnClick()
        {
            // Once the first-time flow is complete, clicks are ignored while any popup is open.
            // During the flow they go through.
            if (_firstTimeFlow.IsCompleted() && _popupManager.IsAnyPopupOpened())
            {
                return;
            }

            // in this case we want to disable the button for current flow state.
            CheckState();
            if (!_button.interactable)
            {
                return;
            }

            // With preview level 5, a level 5 player goes to the selection tab and a level 4
            // player starts a battle at once.
            if (_playerData.PlayerLevel >= _settings.ClassBattles.PreviewLevel)
            {
                _shipyardUI.CurrentTab = ShipyardTabType.BattleSelection;
                return;
            }
            
            _shipyardUI.GoToBattle();
        }
    }
}
