/*
 * Opens the galaxy coordinates popup on click, and is shown only once the player level reaches the
 * galaxy exploration required level. Visibility is recomputed on each level change.
 */
using Data;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Buttons
{
    [RequireComponent(typeof(Button))]
    public class GalaxyCoordinatesScannerButton : MonoBehaviour
    {
        [Inject] private readonly PopupManager _popupManager;
        [Inject] private readonly Settings _settings;
        [Inject] private readonly PlayerData _playerData;

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OnClick);

            // Subscribing in Awake rather than OnEnable keeps the handler running while the object
            // is hidden, so it can show the button again.
            _playerData.PlayerLevelChanged += OnLevelChanged;
            // Sets the initial visibility from the current level.
            OnLevelChanged();
        }

        private void OnDestroy()
        {
            _playerData.PlayerLevelChanged -= OnLevelChanged;
        }

        private void OnClick()
        {
            _popupManager.ShowGalaxyCoordinatesPopup();
        }

        private void OnLevelChanged()
        {
            gameObject.SetActive(_playerData.PlayerLevel >= _settings.GalaxyExploration.RequiredLevel);
        }
    }
}
