/*
 * Lists the exchange packs from settings as buttons, paired with the player's per-pack data, and
 * rebuilds the list each time the player's exchange data changes. When any pack has hit its limit,
 * a reset line is shown and a coroutine refreshes a countdown to the next reset time. The
 * coroutine handle is kept so each rebuild stops the old countdown before possibly starting a new
 * one.
 */
using System.Collections;
using System.Linq;
using Data;
using Data.Purchases;
using UI.Buttons;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
    public class ExchangePopup : Popup
    {
        [SerializeField] private RectTransform _container;
        [SerializeField] private ExchangeButton _buttonPrefab;
        [SerializeField] private Button _closeButton;
        [SerializeField] private GameObject _resetLine;
        [SerializeField] private Text _countdown;

        [Inject] private readonly Settings _settings;
        [Inject] private readonly PlayerData _player;
        [Inject] private readonly Localizer _localizer;
        [Inject] private readonly IInstantiator _instantiator;
        [Inject] private readonly ExchangeService _exchangeService;

        private Coroutine _countDownCoroutine;

        private void Awake()
        {
            _closeButton.onClick.AddListener(Close);
            // The list is built once here, before the subscription, so later rebuilds come only
            // from data change events.
            Init();
            _player.ExchangeDataChanged += OnExchangeDataChanged;
        }

        private void OnDestroy()
        {
            _player.ExchangeDataChanged -= OnExchangeDataChanged;
        }

        private void OnExchangeDataChanged(ExchangeData obj)
        {
            Init();
        }

        private void Init()
        {
            // Stops the running countdown so a rebuild never leaves two coroutines writing the
            // same label.
            if (_countDownCoroutine != null)
                StopCoroutine(_countDownCoroutine);

            foreach (RectTransform child in _container)
                Destroy(child.gameObject);

            // Packs are shown in reverse of their settings order, and disabled packs are skipped
            // below.
            var packs = _settings.ExchangeSettings.Packs.AsEnumerable().Reverse().ToList();
            var anyPackBlocked = false;
            foreach (var setting in packs)
            {
                if (setting.IsPackDisabled)
                    continue;
                
                var button = _instantiator.InstantiatePrefabForComponent<ExchangeButton>(_buttonPrefab, _container);
                var data = _player.ExchangeData.GetPackData(setting);
                button.Init(setting, data);
                // A pack counts as blocked only when it has a positive limit and its count has
                // reached it. A limit of 0 never blocks.
                anyPackBlocked |= data.Count > 0 && setting.Limit > 0 && data.Count >= setting.Limit;
            }

            _resetLine.SetActive(anyPackBlocked);

            // The countdown starts only when some pack is blocked, since the reset time matters
            // only then.
            if (anyPackBlocked)
                _countDownCoroutine = StartCoroutine(Countdown(_player.ExchangeData.NextResetTime));
        }

        private IEnumerator Countdown(long targetTime)
        {
            // Refreshes the remaining time every 30 seconds, so the label can lag by up to that
            // long; once server time passes the target, the loop ends and the label shows zero.
            while (targetTime >= _player.ServerTime)
            {
                _countdown.text = _localizer.GetLocalizedTime(targetTime - _player.ServerTime);
                yield return new WaitForSeconds(30);
            }

            _countdown.text = _localizer.GetLocalizedTime(0);
        }
    }
}
