/*
 * Offers a reroll for watching a rewarded ad, limited by a use count and a cooldown end time
 * stored in PlayerData. On each enemy-ship-loaded event it either shows the remaining free uses
 * or, during cooldown, starts a coroutine that redraws the countdown every frame. Request plays
 * the ad and rerolls only on success; if the ad fails, the button is re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using Data;
using Zenject;
using Utils;
using Utils.Localization;
using System.Collections;
namespace UI.Reroll
{
    public class RerollForAdButton : MonoBehaviour
    {
        [SerializeField]
        private Text _counterText = null;
        [Inject]
        private readonly Settings _settings = null;
        [Inject]
        private readonly Localizer _localizer = null;
        [Inject]
        private readonly PlayerData _playerData = null;
        [Inject]
        private readonly AdvertisingManager _advertisingManager = null;
        private Button _button = null;

        private int RerollCount => _playerData.RerollForAdCount;
        private long AdCooldownEnd => _playerData.RerollForAdCooldownEnd;
        private void Start()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(Request);
            _button.targetGraphic.color = _settings.VisualSettings.Reroll.RerollAdColor;
            EventManager.Attach<EnemyShipLoaded>(OnEnemyShipLoaded);
            // The counter stays blank until the first enemy-ship-loaded event.
            _counterText.text = string.Empty;
        }
        private void OnDestroy()
        {
            EventManager.Detach<EnemyShipLoaded>(OnEnemyShipLoaded);
        }
        private void Refresh()
        {
            if (OnCooldown())
            {
                // Shows the time left as the cooldown end minus the current server time.
                _counterText.text = StringUtil.TimeToString(AdCooldownEnd - _playerData.ServerTime);
                _button.interactable = false;
            }
            else
            {
                var rerollFreeStr = _localizer.Convert("%FREE_REROLL%");
                var freeCount = _settings.RerollForAdLimit;
                // Example: a limit of 3 with 1 use spent shows "… 2/3".
                _counterText.text = $"{rerollFreeStr} {freeCount - RerollCount}/{freeCount}";
                _button.interactable = true;
            }
        }
        private void OnEnemyShipLoaded(EnemyShipLoaded e)
        {
            if (OnCooldown())
            {
                StartCoroutine(Countdown());
            }
            else
            {
                Refresh();
            }
        }
        /// <summary>
        /// Refreshes once per frame while ServerTime is below AdCooldownEnd. The final Refresh
        /// switches to the counter text and re-enables the button.
        /// </summary>
        private IEnumerator Countdown()
        {
            while (OnCooldown())
            {
                Refresh();
                yield return null;
            }
            Refresh();
        }
        private void Request()
        {
            _button.interactable = false;
            _advertisingManager.ShowRewardedVideo(success =>
            {
                if (success)
                {
                    // The second flag is set only on this ad path.
                    RerollManager.Instance.Reroll(false, true, false);
                }
                else
                {
                    // The callback can arrive after this object is destroyed. Unity's overloaded
                    // == makes a destroyed Button compare equal to null, so the check skips it.
                    if (_button != null)
                    {
                        _button.interactable = true;
                    }
                }
            });
        }
        private bool OnCooldown()
        {
            return _playerData.ServerTime < AdCooldownEnd;
        }
    }
}
