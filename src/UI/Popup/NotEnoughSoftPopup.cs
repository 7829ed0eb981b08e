/*
 * Shows a soft and hard price. On accept it closes itself and then passes the stored price to the
 * callback set by Init, so Init must be called before the button is pressed.
 */
using System;
using Data.Purchases;
using UI.Icons;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Popup
{
    public class NotEnoughSoftPopup : Popup
    {
        [SerializeField] private Text _softValue;
        [SerializeField] private Text _hardValue;
        [SerializeField] private Button _acceptButton;
        
        private Action<Price> _onAccept;
        private Price _price;

        private void Awake()
        {
            _acceptButton.onClick.AddListener(AcceptAndUseHard);
        }

        private void AcceptAndUseHard()
        {
            Close();
            _onAccept?.Invoke(_price);
        }
        
        internal void Init(long soft, long hard, Action onAccept)
        {
            // Wraps the parameterless callback so that it ignores the price argument.
            Init(new Price(soft, hard), _ => onAccept?.Invoke());
        }

        internal void Init(Price price, Action<Price> onAccept)
        {
            _softValue.text = price.Soft.ToString();
            _hardValue.text = price.Hard.ToString();
            _price = price;
            _onAccept = onAccept;
        }
    }
}
