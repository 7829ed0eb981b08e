/*
 * Shows the price of an extra galaxy coordinates slot and opens the slot purchase popup when
 * pressed. The exploration service computes the price once, in Start. Its soft part goes to the
 * credits panel and its hard part to the celestium panel, and it is not recalculated afterwards.
 * The click listener is added in Start and removed in OnDestroy.
 */
using Data.Purchases;
using UI.Panels;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.GalacticExploration
{
    [RequireComponent(typeof(Button))]
    public class GalaxyCoordinatesSlotPurchaseButton : MonoBehaviour
    {
        [SerializeField] private CostPanel _creditsPanel;
        [SerializeField] private CostPanel _celestiumPanel;
        
        [Inject] private readonly GalaxyExploration.GalaxyExplorationService _galaxyExplorationService;
        [Inject] private readonly PopupManager _popupManager;

        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
        }

        void Start()
        {
            UpdateCostPanels();
            _button.onClick.AddListener(OnClick);
        }

        void OnDestroy()
        {
            _button.onClick.RemoveListener(OnClick);
        }

        private void OnClick()
        {
            _popupManager.ShowGalaxyCoordinatesSlotPurchasePopup();
        }

        private void UpdateCostPanels()
        {
            Price slotPrice = _galaxyExplorationService.CalculateSlotCost();
            _creditsPanel.SetCost(slotPrice.Soft);
            _celestiumPanel.SetCost(slotPrice.Hard);
        }
    }
}
