/*
 * Shows the cancel-trial button only while the activated shipyard slot holds a trial ship. A click
 * hands the current slot to the trial service's cancel popup. The subscription is made in Awake,
 * so it keeps working while the object is inactive.
 */
using Data;
using Events;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Buttons {
    [RequireComponent(typeof(Button))]
    public class CancelTrialButton : MonoBehaviour {
        [Inject] private readonly BuildCameraController _buildCameraController;
        [Inject] private readonly ShipTrialService _shipTrialService;
        [Inject] private readonly ShipyardUI _shipyardUi;
        [Inject] private readonly Shipyard _shipyard;
        private Button _button;

        private void Awake() {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(OnClick);
            // This is attached in Awake rather than Start, because OnSlotActivated deactivates
            // this object and must still be able to turn it back on later.
            EventManager.Attach<ShipyardSlotActivated>(OnSlotActivated);
        }

        private void OnDestroy() {
            EventManager.Detach<ShipyardSlotActivated>(OnSlotActivated);
        }

        private void OnSlotActivated(ShipyardSlotActivated e) {
            // If the slot has no data, the null-conditional makes isShown false, so the button
            // hides.
            var isShown = (_shipyard.GetSlotData(e.Slot)?.IsTrial ?? false);
            gameObject.SetActive(isShown);
        }

        private void OnClick() {
            // Any camera drag in progress is ended first, so opening the popup does not leave a
            // drag half-done.
            _buildCameraController.ForceEndDrag();
            _shipTrialService.ShowCancelTrialPopup(_shipyardUi.CurrentSlotIndex);
        }
    }
}
