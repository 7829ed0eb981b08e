/*
 * Shows a chest's soft and hard currency amounts from its settings, hiding each plate when its
 * amount is zero or less. SetChestSettings is virtual, so a subclass can call it and then fill
 * more fields.
 */
using Data.SpecialOffer;
using Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class ChestOpenedPopup : global::UI.Popup.Popup
    {
        [SerializeField] private Text _softCount;
        [SerializeField] private Text _hardCount;
        [SerializeField] private GameObject _softPlate;
        [SerializeField] private GameObject _hardPlate;

        public virtual void SetChestSettings(ChestSettings chestSettings)
        {
            _softPlate.SetActive(chestSettings.SoftCurrency > 0);
            _hardPlate.SetActive(chestSettings.HardCurrency > 0);
            
            _softCount.text = chestSettings.SoftCurrency.ToString().Convert();
            _hardCount.text = chestSettings.HardCurrency.ToString().Convert();
        }
    }
}
