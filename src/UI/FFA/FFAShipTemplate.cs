/*
 * Fills one ship entry with its name, dot-formatted price, tinted icon and interactability. Button
 * clicks go to the callback passed to Setup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.FFA
{
    public class FFAShipTemplate : MonoBehaviour
    {
        [SerializeField] private Text _shipName;
        [SerializeField] private Text _shipPrice;
        [SerializeField] private Image _shipIcon;
        [SerializeField] private Button _button;

        private Action _onClick;


        private void Awake()
        {
            _button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            // Before Setup, or with a null callback, clicks do nothing.
            _onClick?.Invoke();
        }
        
        public void Setup(string shipName, long price, Sprite shipIcon, Color color, Action onClick, bool interactable)
        {
            _shipName.text = shipName;
            _shipPrice.text = StringUtil.DotFormat(price);
            _shipIcon.sprite = shipIcon;
            _shipIcon.color = color;
            _button.interactable = interactable;
            _onClick = onClick;
        }
    }
}
