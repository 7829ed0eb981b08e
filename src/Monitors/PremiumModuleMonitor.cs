/*
 * Queues a popup for a black-market module that unlocks at the player's new level. On a level
 * change inside the player menu, the popup is handled at once; elsewhere the request is deferred
 * through the _show flag. Scene loads are watched in two stages. The first handler waits for the
 * first player-menu scene, then hands over to a second handler. From then on, that second handler
 * shows deferred popups on each later menu load. The level last handled is stored in PlayerPrefs
 * so a level is not handled twice.
 */
using System.Linq;
using Data;
using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

namespace Monitors
{
    public class PremiumModuleMonitor : MonoBehaviour
    {
        /// <summary>
        /// A public field, so it is serialized and the inspector value overrides this default key.
        /// </summary>
        public string PremiumModuleShownLevelKey = "premiumModuleShownLevel";

        [Inject]
        private PopupManager _popupManager;

        [Inject]
        private PlayerData _playerData;

        [Inject]
        private ModuleDatabase _moduleDatabase;

        /// <summary>
        /// Set when a level change happens outside the player menu, and cleared whenever the popup
        /// is handled.
        /// </summary>
        private bool _show;

        private void Awake()
        {
            SceneManager.sceneLoaded += OnSceneLoadedBeforeMenu;
            _playerData.PlayerLevelChanged += OnPlayerLevelChanged;
        }

        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoadedBeforeMenu;
            // Both scene handlers are removed because either one may be attached, depending on
            // whether a menu scene has loaded.
            SceneManager.sceneLoaded -= OnSceneLoaded;
            _playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
        }

        private void OnPlayerLevelChanged()
        {
            if (SceneUtils.IsPlayerMenu())
            {
                ShowPopup();
            }
            else
            {
                _show = true;
            }
        }

        private void OnSceneLoadedBeforeMenu(Scene scene, LoadSceneMode loadSceneMode)
        {
            if (SceneUtils.IsPlayerMenu(scene))
            {
                // C# raises an event on the delegate list as it stood before this swap, so
                // OnSceneLoaded first runs on the next scene load.
                SceneManager.sceneLoaded -= OnSceneLoadedBeforeMenu;
                SceneManager.sceneLoaded += OnSceneLoaded;
            }
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
        {
            // A missing key reads as 0, so any level above 0 passes on a fresh install.
            int lastShownPlayerLevel = PlayerPrefs.GetInt(PremiumModuleShownLevelKey);

            if (_show && SceneUtils.IsPlayerMenu(scene) && lastShownPlayerLevel < _playerData.PlayerLevel)
            {
                ShowPopup();
            }
        }

        private void ShowPopup()
        {
            // The level is recorded before the search, so it counts as handled even when no
            // matching module exists.
            _show = false;

            PlayerPrefs.SetInt(PremiumModuleShownLevelKey, _playerData.PlayerLevel);
            PlayerPrefs.Save();

            // Only the first module that is black-market visible, requires exactly the current
            // level, and is not yet unlocked is queued.
            Module module = _moduleDatabase.Values.FirstOrDefault(m =>
                m.Visible == ModuleVisibility.BlackMarket && m.RequiredPlayerLevel == _playerData.PlayerLevel &&
                !_playerData.IsTechUnlocked(m.name));
            if (module != null)
            {
                _popupManager.QueuePremiumModulePopup(module);
            }
        }
    }
}
