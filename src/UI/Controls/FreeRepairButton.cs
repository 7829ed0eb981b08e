/*
 * Shows the free ship repairs left on unexpired chests, both purchased and from free offers, and
 * triggers a free repair of the current ship on click. Both services' ChestsAvailable events and
 * each enable call Refresh, which hides the button once no repairs remain. Repair disables the
 * button, repairs, and reports a TE_RepairFree tracking event with the current ship's blueprint.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using Purchases;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class FreeRepairButton : MonoBehaviour
    {
        [SerializeField]
        private Text _text;
        
        [Inject]
        private Localizer _localizer;
        
        [Inject]
        private PurchasesService _purchasesService;

        [Inject]
        private FreeOffers.FreeOffersService _freeOffersService;

        [Inject]
        private Shipyard _shipyard;
        
        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(Repair);

            _purchasesService.ChestsAvailable += OnChestsAvailable;
            _freeOffersService.ChestsAvailable += OnChestsAvailable;
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void OnDestroy()
        {
            _purchasesService.ChestsAvailable -= OnChestsAvailable;
            _freeOffersService.ChestsAvailable -= OnChestsAvailable;
        }

        private void OnChestsAvailable(List<string> list)
        {
            Refresh();
        }
        
        private void Refresh()
        {
            var chestsData = _purchasesService.GetNotExpiredChests();
            // The purchased list is extended in place with the free offer chests, so both sources
            // count toward one total.
            chestsData.AddRange(_freeOffersService.GetNotExpiredChests());

            var remainingRepairs = chestsData.Sum(x => x.FreeRepairsCountLeft);
            // The denominator sums each chest's configured FreeRepairsCount and counts a chest
            // without settings as 0. For example, two chests with 3 and 2 repairs, one already
            // used, show 4/5.
            var initialRepairs = chestsData.Sum(x => Services.AbstractChestsService.FindChestSettings(x)?.FreeRepairsCount ?? 0);
            
            gameObject.SetActive(remainingRepairs > 0);
            _button.interactable = remainingRepairs > 0;

            _text.text = $"{_localizer.Convert("%SHOP_BUNDLE_BONUS%")} {remainingRepairs}/{initialRepairs}";
        }

        private void Repair()
        {
            // Disabled at once so repeated taps cannot start more repairs; only a later Refresh
            // makes it interactable again.
            _button.interactable = false;
            _shipyard.RepairShipWithoutPrice(true);

            var currentShip = ShipyardUI.Instance.GetCurrentShip();
            TrackerManager.Instance.PrepareEvent(TrackEventName.TE_RepairFree);
            TrackerManager.Instance.AddEventAttribute("Ship", currentShip.BlueprintId); 
            TrackerManager.Instance.FlushPreparedEvent(); 
        }
    }
}
