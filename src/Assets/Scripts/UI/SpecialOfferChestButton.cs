/*
 * Shows a button for the first starter-pack chest that the special offer service reports as not
 * expired, and hides the button when there is none. Awake subscribes to the service's update and
 * obtained events, and both events lead to the same refresh. Until the chest's restoration time
 * has passed, the button cannot be clicked and a plate counts down each frame. A click asks the
 * service to open the chest, and its callback shows the chest-opened popup.
 */
using SpecialOffers;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using Utils;
using Zenject;

namespace Assets.Scripts.UI
{
  [RequireComponent (typeof (Button))]
  public class SpecialOfferChestButton : MonoBehaviour
  {
    [SerializeField]
    private GameObject _notificationIcon;

    [SerializeField]
    private Animator _animator;
    
    [SerializeField]
    private Text timeLeft;
    
    [SerializeField]
    private GameObject timePlate;
    
    [Inject]
    private SpecialOfferService _specialOfferService;
    
    [Inject]
    private PopupManager _popupManager;
    
    [Inject]
    private Settings _settings;
    private Button _button;
    private Data.SpecialOffer.StarterPackData _starterPackData;
    /// <summary>
    /// Set while an open request is pending so extra clicks are ignored; the open callback or any
    /// offer refresh clears it.
    /// </summary>
    private bool _chestOnOpeningTransaction;

    private void Awake()
    {
      _button = GetComponent<Button>();
      _specialOfferService.SpecialOffersUpdated += OnSpecialOffersUpdated;
      _specialOfferService.SpecialOfferObtained += OnSpecialOfferObtained;
      // Runs at once so visibility and button state match the service before the first frame; it
      // may deactivate the object immediately.
      OnSpecialOffersUpdated();
      _button.onClick.AddListener(ShowSpecialOfferChestPopup);
    }

    private void OnEnable()
    {
      var isExpired = _specialOfferService.IsChestRestorationExpired(_starterPackData);
      _animator.SetBool("IdleAnimationEnabled", isExpired);
      _animator.Play("SellButtonLoop");
    }

    private void Update()
    {
      // Remaining seconds until restoration ends; once this turns negative the label keeps its
      // last shown value.
      var time = _starterPackData.ChestRestorationExpiredTime - Time.realtimeSinceStartup;
      if (time < 0)
      {
        return;
      }
      timeLeft.text = global::Utils.StringUtil.TimeToString(time);
    }

    private void OnDestroy()
    {
      _specialOfferService.SpecialOffersUpdated -= OnSpecialOffersUpdated;
      _specialOfferService.SpecialOfferObtained -= OnSpecialOfferObtained;
    }

    private void OnSpecialOfferObtained(string s)
    {
      OnSpecialOffersUpdated();
    }

    private void OnSpecialOffersUpdated()
    {
      _chestOnOpeningTransaction = false;
      _starterPackData = _specialOfferService.GetFirstNotExpiredChest();
      // Inactive objects get no Update or clicks, so with this line those paths run only while
      // chest data is non-null.
      gameObject.SetActive(_starterPackData != null);

      if (_starterPackData == null)
      {
        return;
      }
      var isExpired = _specialOfferService.IsChestRestorationExpired(_starterPackData);
      _animator.SetBool("IdleAnimationEnabled", isExpired);
      _animator.Play("SellButtonLoop");
      // Clickable only after restoration has passed; before that the countdown plate shows instead
      // of the notification icon.
      _button.interactable = isExpired;
      timePlate.SetActive(!isExpired);
      _notificationIcon.SetActive(isExpired);
    }

    private void ShowSpecialOfferChestPopup()
    {
      if (_chestOnOpeningTransaction)
      {
        return;
      }
      
      _chestOnOpeningTransaction = true;
      _specialOfferService.OpenSpecialOfferChest(_starterPackData.BundleId, ()=> {
        _chestOnOpeningTransaction = false;
        // The popup's chest is looked up in settings by the same bundle id that was opened.
        _popupManager.ShowChestOpenedPopup (_settings.SpecialOffers.GetSpecialOffer(_starterPackData.BundleId).Chest);
      });
    }
  }
}
