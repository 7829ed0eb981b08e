/*
 * Shows a claim-win-streak-reward control while the current shipyard slot can claim that reward.
 * Visibility is updated only when one of three events arrives: a reward is claimed, a slot is
 * activated, or ships are loaded. Clicking checks availability again: if the reward can still be
 * claimed it opens the claim popup for the current slot, otherwise it just hides the content.
 */
using Data;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Buttons {
    public class ClaimWinStreakRewardButton : MonoBehaviour {
        [Inject] private ShipyardUI _shipyardUi;
        [Inject] private PopupManager _popupManager;
        [SerializeField] private GameObject _content;

        private void Awake() {
            // All three events share one handler, which ignores the payload and re-reads the
            // current slot's flag.
            EventManager.Attach<WinStreakRewardClaimEvent>(OnChanged);
            EventManager.Attach<Events.ShipyardSlotActivated>(OnChanged);
            EventManager.Attach<ShipsLoadedEvent>(OnChanged);

            // The Button is found in children rather than on this object. So _content can be a
            // child that gets toggled while this component stays active.
            var button = GetComponentInChildren<Button>();
            button.onClick.AddListener(ShowTradeShipPopup);
        }

        private void OnDestroy() {
            EventManager.Detach<WinStreakRewardClaimEvent>(OnChanged);
            EventManager.Detach<Events.ShipyardSlotActivated>(OnChanged);
            EventManager.Detach<ShipsLoadedEvent>(OnChanged);
        }

        private void UpdateVisibility() {
            _content.SetActive(IsAvailable);
        }

        /// <summary>
        /// Read fresh on every use, so it always reflects the slot that is current at that moment.
        /// </summary>
        private bool IsAvailable => _shipyardUi.CurrentSlot.CanClaimWinStreakReward;

        private void OnChanged(EventManager.IEvent e) {
            UpdateVisibility();
        }

        /// <summary>
        /// The check repeats at click time because the flag may have changed since the last event.
        /// If it has gone false, the click only refreshes visibility instead of opening the popup.
        /// </summary>
        private void ShowTradeShipPopup() {
            if (IsAvailable) {
                _popupManager.ShowClaimWinStreakRewardPopup(_shipyardUi.CurrentSlot);
            }
            else {
                UpdateVisibility();
            }
        }
    }
}
