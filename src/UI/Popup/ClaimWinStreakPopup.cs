/*
 * Shows a ship slot's win streak reward and sends a claim request to the server when the button is
 * pressed. Init must come before the click: it stores the slot, shows the reward and sends an
 * analytics event with the ship name and slot index.
 */
using Extensions;
using Server.Request;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Popup
{
    public class ClaimWinStreakPopup : global::UI.Popup.Popup
    {
        [SerializeField] private Text _rewardAmount;
        [SerializeField] private Button _button;

        [Inject] private ServerManager _serverManager;
        
        private Slot _slot;

        private void Awake()
        {
            _button.onClick.AddListener(OnClaim);
        }

        public void Init(Slot slot)
        {
            _slot = slot;
            _rewardAmount.text = _slot.Blueprint.WinStreakReward.ToString();
            
            var trackerManager = BehaviourSingleton<TrackerManager>.Instance;
            trackerManager.PrepareEvent(TrackEventName.TE_ShipWinstreakOpen);
            trackerManager.AddEventAttribute("Ship", slot.Blueprint.name);
            trackerManager.AddEventAttribute("Slot", slot.Index);
            trackerManager.FlushPreparedEvent();
        }
        
        private void OnClaim()
        {
            // If the shipyard's current slot is no longer this popup's slot, the popup closes
            // without sending a claim.
            if (_slot.Index != NonPersistentSingleton<ShipyardUI>.Instance.CurrentSlotIndex)
            {
                Close();
                return;
            }

            _serverManager.Send(new ClaimWinStreakRewardRequest(_slot.Index));
            Close();
        }
    }
}
