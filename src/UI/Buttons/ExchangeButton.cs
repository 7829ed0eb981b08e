/*
 * One exchange-pack button. Init fills colour, price, reward and limit text from the pack settings
 * and the player's pack data, and disables the button once a limited pack reaches its limit. A
 * click asks the exchange service to buy the stored pack; clicks before Init do nothing.
 */
using Data.Purchases;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Buttons
{
    public class ExchangeButton : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Text _priceText;
        [SerializeField] private Text _rewardText;
        [SerializeField] private Text _limitText;
        [SerializeField] private Button _button;
        [SerializeField] private Graphic _backGraphic;
        [SerializeField] private RectTransform _rewardTransform;

        [Inject] private readonly Localizer _localizer;
        [Inject] private readonly ExchangeService _exchangeService;

        private ExchangePackSettings _packSettings;

        private void Awake()
        {
            _button.onClick.AddListener(OnButtonClick);
        }

        private void OnButtonClick()
        {
            if (_packSettings == null)
            {
                return;
            }
            
            _exchangeService.BuyExchangePack(_packSettings, true);
        }

        internal void Init(ExchangePackSettings settings, ExchangePackData packData)
        {
            _packSettings = settings;
            
            _backGraphic.color = _packSettings.Color;
            _priceText.text    = _packSettings.Price.ToString();
            _rewardText.text   = _packSettings.Value.ToString();
            _limitText.enabled = !_packSettings.IsPackLimitless;
            // The limit text is formatted with bought count and limit even for limitless packs,
            // where it is only hidden.
            _limitText.text    = _localizer.Convert("%EXCHANGE_LIMIT%", packData.Count, _packSettings.Limit);
            // With limit 3, a count of 3 makes the button half transparent, blocks raycasts and
            // disables it, while a count of 2 keeps it fully active. Limitless packs always take
            // the active branch.
            if (!_packSettings.IsPackLimitless && packData.Count >= _packSettings.Limit)
            {
                _canvasGroup.alpha = 0.5f;
                _canvasGroup.blocksRaycasts = false;
                _button.interactable = false;
            }
            else
            {
                _canvasGroup.alpha = 1;
                _canvasGroup.blocksRaycasts = true;
                _button.interactable = true;
            }

            // IconSize is a percentage: 150 gives scale 1.5, and 100 keeps the natural size.
            _rewardTransform.localScale = Vector3.one * (_packSettings.IconSize / 100f);
        }
    }
}
