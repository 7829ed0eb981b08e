/*
 * Sorts a player's chests, as supplied by each subclass together with their settings, into
 * expired, waiting-to-restore and available groups. It does this by comparing chest timestamps
 * with PlayerData.ServerTime. Injected PlayerData and ServerManager fields must be filled by
 * Zenject before any time check or open request runs. Opening a chest goes through ServerManager,
 * and the ChestOpened event fires only in the server's success callback. CheckAvailableChests
 * reports the bundle ids of available chests through ChestsAvailable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.FreeOffers;
using Data.Purchases;
using Data.SpecialOffer;
using Zenject;

namespace Services
{
    public abstract class AbstractChestsService
    {
        /// <summary>
        /// Both events start with an empty handler, so they can be raised directly without checking
        /// for subscribers.
        /// </summary>
        public event Action<List<string>> ChestsAvailable = bundleIds => { };
        public event Action<string> ChestOpened = bundleId => { };

        [Inject]
        private PlayerData _playerData;

        [Inject]
        private ServerManager _serverManager;

        /// <summary>
        /// Выдает настройки сундуков. Должен реализовывать каждый наследник.
        /// </summary>
        /// <param name="chestData">Данные сундука</param>
        /// <returns>Настройки сундука</returns>
        public abstract ChestSettings GetChestSettings(ChestData chestData);

        /// <summary>
        /// Выдает все сундуки игрока. Должен реализовывать каждый наследник.
        /// </summary>
        /// <returns>Список сундуков из бандлов игрока</returns>
        protected abstract List<ChestData> GetChestsData();

        public void CheckAvailableChests()
        {
            var bundleIds = GetAvailableChests()
                .Select(x => x.BundleId)
                .ToList();

            // The list can be empty, and it can hold the same bundle id more than once if several
            // available chests share a bundle.
            ChestsAvailable(bundleIds);
        }

        /// <summary>
        /// Returns chests still within their duration whose restoration time has not yet passed,
        /// meaning they were opened and are cooling down.
        /// </summary>
        public List<ChestData> GetNotRestoredChests()
        {
            if (GetChestsData().Count == 0)
            {
                return new List<ChestData>();
            }

            return GetChestsData()
                .Where(x =>
                {
                    // Settings are fetched once per chest and passed to both checks, so neither
                    // check looks them up again.
                    var chestSettings = GetChestSettings(x);
                    return !IsChestExpired(x, chestSettings) && !IsChestRestored(x, chestSettings);
                })
                .ToList();
        }

        public List<ChestData> GetNotExpiredChests()
        {
            if (GetChestsData().Count == 0)
            {
                return new List<ChestData>();
            }

            return GetChestsData()
                .Where(x => !IsChestExpired(x, GetChestSettings(x)))
                .ToList();
        }

        /// <summary>
        /// Returns chests that are not expired and have finished restoring, meaning they can be
        /// opened now.
        /// </summary>
        public List<ChestData> GetAvailableChests()
        {
            if (GetChestsData().Count == 0)
            {
                return new List<ChestData>();
            }

            return GetChestsData()
                .Where(x =>
                {
                    var chestSettings = GetChestSettings(x);
                    return !IsChestExpired(x, chestSettings) && IsChestRestored(x, chestSettings);
                })
                .ToList();
        }

        /// <summary>
        /// If no available chest has this bundle id, nothing is sent and onSuccess is never called.
        /// Otherwise ChestOpened is raised before onSuccess, and only once the server reports
        /// success.
        /// </summary>
        public void OpenAvailableChestFromBundle(string bundleId, Action onSuccess = null)
        {
            var availableChestsWithTargetBundle = GetAvailableChests().Any(x => x.BundleId == bundleId);
            if (availableChestsWithTargetBundle)
            {
                _serverManager.OpenChestFromBundle(bundleId, () =>
                {
                    ChestOpened(bundleId);
                    onSuccess?.Invoke();
                });
            }
        }

        public long TimeLeftForChestRestoration(ChestData chestData)
        {
            // The result is negative once restoration is over. Example: LastOpenedTime 1000,
            // Restoration 300 and ServerTime 1200 give 100 left.
            return chestData.LastOpenedTime + GetChestSettings(chestData).Restoration - _playerData.ServerTime;
        }

        public long TimeLeftForChestExpiration(ChestData chestData)
        {
            return chestData.TimeOfStart + GetChestSettings(chestData).Duration - _playerData.ServerTime;
        }

        /// <summary>
        /// Settings are optional, and when omitted they are looked up through the subclass's
        /// GetChestSettings.
        /// </summary>
        public bool IsChestExpired(ChestData chestData, ChestSettings chestSettings = null)
        {
            if (chestSettings == null)
            {
                chestSettings = GetChestSettings(chestData);
            }
            // For integer times, "< ServerTime + 1" is the same as "<= ServerTime". Example:
            // TimeOfStart 1000, Duration 500 and ServerTime 1500 give 1500 < 1501, so the chest
            // counts as expired at that exact second.
            return chestData.TimeOfStart + chestSettings.Duration < _playerData.ServerTime + 1;
        }

        public bool IsChestRestored(ChestData chestData, ChestSettings chestSettings = null)
        {
            if (chestSettings == null)
            {
                chestSettings = GetChestSettings(chestData);
            }
            // The same boundary rule applies here: a chest counts as restored from the second
            // LastOpenedTime plus Restoration equals ServerTime.
            return chestData.LastOpenedTime + chestSettings.Restoration < _playerData.ServerTime + 1;
        }
        
        /// <summary>
        /// Looks in purchase settings by BundleId first, then in free offers by Id, so a purchase
        /// match wins if both exist. It throws when neither has the chest.
        /// </summary>
        public static ChestSettings FindChestSettings(ChestData chestData)
        {
            var purchaseSettings = CustomScriptableObject<Settings>.Instance.Purchases.FirstOrDefault(x => x.BundleId == chestData.BundleId);
            if (purchaseSettings != null)
            {
                return purchaseSettings.ChestSettings;
            }
            var freeOfferSettings = CustomScriptableObject<Settings>.Instance.FreeOffers.FreeOffers.FirstOrDefault(x => x.Id == chestData.BundleId);
            if (freeOfferSettings != null)
            {
                return freeOfferSettings.Chest;
            }

            throw new Exception($"Chest settings {chestData.BundleId} not exists");
        }
    }
}
