/*
 * Shows a slide-out chest panel whose toggle and notification indicators follow the state of two
 * chest buttons. Start hooks both the purchase service and the free-offer service, so a chest
 * becoming available or being opened triggers CheckState, and OnDestroy removes those same
 * handlers. CheckState shows the toggle when either button is active and the notification when
 * either button is interactable. Toggle flips _isOpen and tweens the background pivot. The canvas
 * is enabled before the panel opens and is disabled only after the closing tween has finished.
 */
using System.Collections.Generic;
using DG.Tweening;
using Purchases;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using JetBrains.Annotations;
using FreeOffers;

public class ContainerPanel : MonoBehaviour
{
    [SerializeField] private RectTransform _background;
    [SerializeField] private Sprite _arrowLeft;
    [SerializeField] private Sprite _arrowRight;
    [SerializeField] private Image _arrowImage;
    [SerializeField] private Button _purchasedChestButton;
    [SerializeField] private Button _freeOfferChestButton;
    [SerializeField] private GameObject _toggleObject;
    [SerializeField] private GameObject _notification;
    [SerializeField] private Canvas _canvas;

    [Inject] private PurchasesService _purchasesService;
    [Inject] private FreeOffersService _freeOffersService;

    private bool _isOpen;

    private void Start()
    {
        _purchasesService.ChestsAvailable += OnChestsAvailable;
        _purchasesService.ChestOpened += OnChestOpened;

        _freeOffersService.ChestsAvailable += OnChestsAvailable;
        _freeOffersService.ChestOpened += OnChestOpened;

        // Runs once at startup so the indicators match the buttons before any service event
        // arrives.
        CheckState();
    }

    private void OnDestroy()
    {
        _purchasesService.ChestsAvailable -= OnChestsAvailable;
        _purchasesService.ChestOpened -= OnChestOpened;

        _freeOffersService.ChestsAvailable -= OnChestsAvailable;
        _freeOffersService.ChestOpened -= OnChestOpened;
    }

    private void OnChestOpened(string skuName)
    {
        CheckState();
    }

    private void OnChestsAvailable(List<string> obj)
    {
        CheckState();
    }

    private void CheckState()
    {
        var toggleShow = _purchasedChestButton.isActiveAndEnabled || _freeOfferChestButton.isActiveAndEnabled;
        _toggleObject.SetActive(toggleShow);

        var notification = _purchasedChestButton.interactable || _freeOfferChestButton.interactable;
        _notification.SetActive(notification);
    }

    [UsedImplicitly]
    public void Toggle()
    {
        _isOpen = !_isOpen;
        if (_isOpen)
        {
            // Killing a running close tween here stops its OnComplete from disabling the canvas
            // after a quick reopen.
            _background.DOKill();

            _canvas.enabled = true;
            _background.DOPivotX(0, 0.5f)
                       .SetEase(Ease.InOutSine)
                       .Play();

            _arrowImage.sprite = _arrowLeft;
        }
        else
        {
            _background.DOKill();

            // A pivot x of 1 slides the panel back out of view. The canvas stays enabled until
            // this tween completes, so the slide remains visible.
            _background.DOPivotX(1, 0.5f)
                       .SetEase(Ease.InOutSine)
                       .OnComplete(() => { _canvas.enabled = false; })
                       .Play();

            _arrowImage.sprite = _arrowRight;
        }
    }
}
