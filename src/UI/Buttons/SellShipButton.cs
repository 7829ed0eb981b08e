/*
 * Ship-shop button, hidden for trial slots and interactable only for a valid current slot when the
 * first-time flow allows buying. While enabled, it rechecks on flow changes and slot activation. A
 * click sends a tutorial tracking event and opens the ship categories. Check is public and is not
 * run on enable.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Buttons
{
    [RequireComponent(typeof(Button))]
    public class SellShipButton : MonoBehaviour
    {
        [Inject] private ShipyardUI _shipyardUi;
        [Inject] private Shipyard _shipyard;
        [Inject] private FirstTimeFlow _firstTimeFlow;

        /// <summary>
        /// Clickable only when the button is active in the hierarchy and interactable.
        /// </summary>
        public bool IsClickable => gameObject.activeInHierarchy && _button.interactable;

        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(OnClick);
        }

        private void OnEnable()
        {
            _firstTimeFlow.StateChanged += OnFlowStateChanged;
            EventManager.Attach<Events.ShipyardSlotActivated>(OnChanged);
        }

        private void OnDisable()
        {
            _firstTimeFlow.StateChanged -= OnFlowStateChanged;
            EventManager.Detach<Events.ShipyardSlotActivated>(OnChanged);
        }

        private void OnFlowStateChanged(FlowState state)
        {
            Check();
        }

        private void OnChanged(EventManager.IEvent e)
        {
            Check();
        }

        private void OnClick()
        {
            BehaviourSingleton<TrackerManager>.Instance.SendTutorialShipShopButton();
            _shipyardUi.OpenShipCategories();
        }

        public void Check()
        {
            // A missing slot counts as not trial, so the button stays visible.
            bool isTrial = _shipyard.GetSlotData(_shipyardUi.CurrentSlotIndex)?.IsTrial ?? false;
            // Hiding here runs OnDisable, which detaches both listeners, so a hidden button stops
            // rechecking until something enables it again.
            gameObject.SetActive(!isTrial);
            
            if (!_shipyardUi.IsCurrentSlotValid)
            {
                _button.interactable = false;
                
                return;
            }
            _button.interactable = _firstTimeFlow.data.isBuyButtonInteractable;
        }
    }
}
