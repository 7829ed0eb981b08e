/*
 * Shows the soft and hard currency amounts of a bundle purchase reward, each in its own panel that
 * is hidden when its amount is zero or less.
 */
using Purchases;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class BundlePurchasePopup : global::UI.Popup.Popup
    {
        [SerializeField] private GameObject _softPanel;
        [SerializeField] private Text _softText;

        [SerializeField] private GameObject _hardPanel;
        [SerializeField] private Text _hardText;

        public void SetBundlePurchaseReward(BundlePurchaseReward bundlePurchaseReward)
        {
            UpdateTextPanel(_softPanel, _softText, bundlePurchaseReward.Soft);
            UpdateTextPanel(_hardPanel, _hardText, bundlePurchaseReward.Hard);
        }

        /// <summary>
        /// The text is written even when the panel ends up hidden. For example, a Soft value of 0
        /// sets the text to "0" and hides the soft panel.
        /// </summary>
        private static void UpdateTextPanel(GameObject panel, Text textComponent, int newValue)
        {
            textComponent.text = newValue.ToString();
            panel.SetActive(newValue > 0);
        }
    }
}
