/*
 * Shows the FFA guide popup once, the first time the player's level reaches the configured
 * requirement. It checks at Start and on every level change. A PlayerPrefs flag keeps the guide
 * from showing again after a restart.
 */
using Data;
using UI.Popup;
using UnityEngine;
using Zenject;

namespace Monitors
{
    public class FfaBattleMonitor : MonoBehaviour
    {
        [Inject]
        private PlayerData _playerData;

        [Inject]
        private PopupManager _popupManager;

        [Inject]
        private global::Settings _settings;

        private void Awake()
        {
            _playerData.PlayerLevelChanged += CheckFfaForGuideShow;
        }

        private void Start()
        {
            CheckFfaForGuideShow();
        }

        private void OnDestroy()
        {
            _playerData.PlayerLevelChanged -= CheckFfaForGuideShow;
        }

        private void CheckFfaForGuideShow()
        {
            // A missing key reads as 0, so a fresh install counts as not shown.
            bool isGuideShown = PlayerPrefs.GetInt("FfaGuideShown") != 0;
            if (isGuideShown || _playerData.PlayerLevel < _settings.ffaLevelRequirement)
            {
                return;
            }

            _popupManager.ShowFfaGuide();
            // Set only after the popup call, so a level below the requirement leaves the flag
            // unset.
            PlayerPrefs.SetInt("FfaGuideShown", 1);
        }
    }
}
