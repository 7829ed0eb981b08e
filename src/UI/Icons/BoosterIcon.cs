/*
 * Shows a booster's icon sprite and color from its settings, or hides itself when the settings are
 * null.
 */
using Data.Boosters;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Icons{
    public class BoosterIcon: MonoBehaviour
    {
        [SerializeField] private Image _icon;

        [Inject] private ImageFactory _imageFactory;
        
        public void SetBoosterSettings(BoosterSettings boosterSettings)
        {
            // Null settings clear the sprite but leave the previous color, since the object is
            // deactivated below anyway.
            _icon.sprite = boosterSettings == null ? null : _imageFactory.GetBoosterIcon(boosterSettings.IconId);
            
            if (boosterSettings != null)
                _icon.color = boosterSettings.GetColor();
            
            gameObject.SetActive(boosterSettings != null);
        }
    }
}
