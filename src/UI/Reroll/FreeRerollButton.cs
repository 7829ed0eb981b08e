/*
 * Shows a free-reroll button only while the unexpired chests from the purchase and free-offer
 * services still have opponent-avoid uses left, and labels it with the remaining and total counts.
 * Awake wires the click handler and subscribes to the enemy-ship-loaded event and to both
 * services' chest events, and OnDestroy removes those same subscriptions. Start and each of these
 * events call Refresh, which recomputes the counts from both chest lists. A click disables the
 * button and asks RerollManager for a reroll.
 */
using System.Linq;
using Data;
using FreeOffers;
using Purchases;
using Services;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Reroll
{
    [RequireComponent(typeof(Button))]
    public class FreeRerollButton : MonoBehaviour
    {
        [SerializeField]
        private Text _text = null;
        [Inject]
        private readonly Settings _settings = null;
        [Inject]
        private readonly Localizer _localizer = null;
        [Inject]
        private readonly PlayerData _playerData = null;
        [Inject]
        private readonly PurchasesService _purchasesService = null;
        [Inject]
        private readonly FreeOffersService _freeOffersService = null;

        private  Button _button = null;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(Reroll);
            _button.targetGraphic.color = _settings.VisualSettings.Reroll.RerollFreeColor;
            
            EventManager.Attach<EnemyShipLoaded>(OnEnemyShipLoaded);
            _purchasesService.ChestsAvailable += OnChestsAvailable;
            _freeOffersService.ChestsAvailable += OnChestsAvailable;
        }

        private void Start()
        {
            Refresh();
        }

        private void OnDestroy()
        {
            _purchasesService.ChestsAvailable -= OnChestsAvailable;
            _freeOffersService.ChestsAvailable -= OnChestsAvailable;

            EventManager.Detach<EnemyShipLoaded>(OnEnemyShipLoaded);
        }

        private void OnChestsAvailable(System.Collections.Generic.List<string> list)
        {
            Refresh();
        }

        private void OnEnemyShipLoaded(EnemyShipLoaded e)
        {
            Refresh();
        }

        private void Refresh()
        {
            // The total combines both services' chests: left sums what each chest still has, and
            // count sums each chest's configured allowance. A chest with no settings adds 0 to
            // count. Example: chests with 1 and 2 left and allowances of 3 and 3 give "… 3/6".
            var chests = _purchasesService.GetNotExpiredChests();
            chests.AddRange(_freeOffersService.GetNotExpiredChests());
            var left = chests.Sum(x => x.FreeOpponentsAvoidLeft);
            var count = chests.Sum(x => AbstractChestsService.FindChestSettings(x)?.FreeOpponentsAvoidCount ?? 0);
            // Subscriptions live in Awake and OnDestroy, not OnEnable and OnDisable, so events
            // still reach Refresh while the object is hidden and can show it again.
            gameObject.SetActive(left > 0);
            _button.interactable = left > 0;
            _text.text = $"{_localizer.Convert("%SHOP_BUNDLE_BONUS%")} {left}/{count}";
        }

        private void Reroll()
        {
            // Stays disabled until a later Refresh re-enables it. Unlike the other two reroll
            // buttons, this one passes true as the third flag.
            _button.interactable = false;
            
            RerollManager.Instance.Reroll(false, false, true);
        }
    }
}
