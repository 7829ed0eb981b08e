/*
 * Shows what an opened chest holds. Soft and hard currency come from the chest's settings, and the
 * remaining free repairs and opponent rerolls come from the chest data itself. Each plate is shown
 * only when the matching settings amount is above zero.
 */
using System;
using Data;
using Extensions;
using Server.Request;
using Services;
using UI.Shop;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Popup
{
    public class Chest2OpenedPopup : global::UI.Popup.Popup
    {
        [SerializeField] private Text _softCount;
        [SerializeField] private GameObject _softPlate;
        [SerializeField] private Text _hardCount;
        [SerializeField] private GameObject _hardPlate;
        [SerializeField] private Text _repairsCount;
        [SerializeField] private GameObject _repairsPlate;
        [SerializeField] private Text _rerollsCount;
        [SerializeField] private GameObject _rerollsPlate;
        
        [Inject] private PopupManager _popupManager;

        public void SetChestData(ChestData chestData)
        {
            var chestSettings = AbstractChestsService.FindChestSettings(chestData);
            
            // A chest with no matching settings throws instead of showing an empty popup.
            if (chestSettings == null)
                throw new Exception("Purchase settings " + chestData.BundleId + " not exists");

            _softPlate.SetActive(chestSettings.SoftCurrency > 0);
            _softCount.text = chestSettings.SoftCurrency.ToString().Convert();
            
            _hardPlate.SetActive(chestSettings.HardCurrency > 0);
            _hardCount.text = chestSettings.HardCurrency.ToString().Convert();
            
            // Visibility follows the count in the settings, but the number shown is what is left
            // in chestData. A plate can therefore be visible and show 0 remaining.
            _repairsPlate.SetActive(chestSettings.FreeRepairsCount > 0);
            _repairsCount.text = chestData.FreeRepairsCountLeft.ToString();
            
            _rerollsPlate.SetActive(chestSettings.FreeOpponentsAvoidCount > 0);
            _rerollsCount.text = chestData.FreeOpponentsAvoidLeft.ToString();
        }
    }
}
