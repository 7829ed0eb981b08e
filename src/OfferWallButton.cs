/*
 * Keeps the offer wall button only when the player level has reached the minimum from settings and
 * otherwise hides it at wake; a click shows a yes/no warning popup whose callback opens the offer
 * wall.
 */
using Advertisement;
using UI.Popup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;

[RequireComponent(typeof(Button))]
public class OfferWallButton : MonoBehaviour
{
    [Inject] private Settings _settings;
    [Inject] private Data.PlayerData _playerData;
    [Inject] private PopupManager _popupManager;
    [Inject] private AdvertisingManager _advertisingManager;

    private void Awake()
    {
        if (_playerData.PlayerLevel >= _settings.OfferWallMinHeroLevel)
        {
            GetComponent<Button>().onClick.AddListener(OnClick);
        }
        else
        {
            gameObject.SetActive(false);   
        }
    }

    private void OnClick()
    {
        _popupManager.ShowYesNoPopup("", "%OFFER_WARNING%", "YES", "NO", () => _advertisingManager.ShowOfferWall());
    }
}
