/*
 * Drives whether the Build tab's undo button can be pressed. Start runs the check once and then
 * subscribes, so the button is correct even before any event fires. After that, the check runs
 * again on every first-time-flow state change and on every change to the ship's undo list. The
 * button is enabled only after module selection in the first-time flow is done, only on the Build
 * tab, and only while the current ship has undos.
 */
using Events;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Buttons {
    [RequireComponent(typeof(Button))]
    public class BuildUndoButton : MonoBehaviour {
        [Inject] private ShipyardUI _shipyardUI;
        [Inject] private FirstTimeFlow _firstTimeFlow;
        [Inject] private ModuleUIHandler _moduleUIHandler;

        private Button _button;

        private void Awake() {
            _button = GetComponent<Button>();
        }

        private void Start() {
            // Evaluating the current state before subscribing sets the starting interactable value
            // without waiting for the next state change.
            OnFlowStateChanged(_firstTimeFlow.GetCurrentState());
            _firstTimeFlow.StateChanged += OnFlowStateChanged;
            EventManager.Attach<UndoListForShipChangedEvent>(OnUndoListForShipChanged);
        }

        private void OnDestroy() {
            _firstTimeFlow.StateChanged -= OnFlowStateChanged;
            EventManager.Detach<UndoListForShipChangedEvent>(OnUndoListForShipChanged);
        }

        /// <summary>
        /// States are compared with &gt;=, so every flow state ordered after ModuleSelectionDone
        /// also passes. Any other state, or any tab other than Build, forces the button off.
        /// </summary>
        private void OnFlowStateChanged(FlowState state) {
            if (state >= FlowState.ModuleSelectionDone && _shipyardUI.CurrentTab == ShipyardTabType.Build) {
                _button.interactable = _moduleUIHandler.Ship.HasUndos();
            }
            else {
                _button.interactable = false;
            }
        }

        /// <summary>
        /// The event payload is ignored. The handler re-reads the flow state and then reuses the
        /// same rule.
        /// </summary>
        private void OnUndoListForShipChanged(UndoListForShipChangedEvent obj) {
            OnFlowStateChanged(_firstTimeFlow.GetCurrentState());
        }
    }
}
