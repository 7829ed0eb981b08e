/*
 * Holds the player's starter-pack records and builds SpecialOffer objects from them. Server
 * responses give remaining times, which ConvertToSpecialOffersData turns into absolute deadlines
 * on the time service's realtime clock; the availability and chest checks compare those deadlines
 * with the current realtime. UpdateSpecialOffersData and OpenSpecialOfferChest send requests whose
 * replies go through InternalUpdateSpecialOffers. That method stores the data, marks a newly first
 * offer as not yet shown and raises SpecialOffersUpdated. A purchase event for a configured bundle
 * raises SpecialOfferObtained. ShowPopup picks a deeplinked offer, the list popup or a single
 * offer's popup, and sends show analytics.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.SpecialOffer;
using Serializer;
using Server;
using Server.Request;
using Services;
using UI;
using UI.Popup;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace SpecialOffers
{
    public class SpecialOfferService
    {
        /// <summary>
        /// Both events start with empty handlers, so Invoke works without any subscriber.
        /// </summary>
        public event Action<string> SpecialOfferObtained = starterPackId => {};
        public event Action SpecialOffersUpdated = () => {};

        /// <summary>
        /// Starts true, so nothing is auto-shown until an update detects a new first available
        /// offer.
        /// </summary>
        public bool NewSpecialOfferShown { get; private set; } = true;
        /// <summary>
        /// Rebuilds the whole offer list on every read.
        /// </summary>
        public bool IsAvailableSpecialOfferExists => GetFirstAvailableSpecialOffer() != null;
        
        public const string SpecialOfferResponsesKey = "specialOfferDataResponses";
        public const string TopShipCode = "TopShip";

        private readonly IBiller _biller;
        private readonly IServerManager _serverManager;
        private readonly Settings _settings;
        private readonly ITimeService _timeService;
        private readonly PlayerData _playerData;
        private readonly Shipyard _shipyard;
        private readonly DiContainer _instantiator;
        private readonly PopupManager _popupManager;

        public SpecialOfferService(
            IBiller biller, 
            IServerManager serverManager, 
            Settings settings, 
            ITimeService timeService, 
            PlayerData playerData, 
            Shipyard shipyard,
            DiContainer instantiator,
            PopupManager popupManager
        )
        {
            _biller = biller;
            _serverManager = serverManager;
            _settings = settings;
            _timeService = timeService;
            _playerData = playerData;
            _shipyard = shipyard;
            _instantiator = instantiator;
            _popupManager = popupManager;

            EventManager.Attach<BundlePurchaseEvent>(OnBundlePurchaseEvent);
        }

        public void SetNewSpecialOfferShown()
        {
            NewSpecialOfferShown = true;
        }
        
        public StarterPackData GetFirstNotExpiredChest()
        {
            return _playerData.StarterPacks.GetReadOnlyData()
                .FirstOrDefault(x => x.State == StarterPackState.Obtained && !IsChestDurationExpired(x));
        }
        
        public StarterPackData GetFirstChestOnRestoration()
        {
            // An opened chest never counts as restoration-expired, so it matches here whatever its
            // restoration deadline is.
            return _playerData.StarterPacks.GetReadOnlyData()
                .FirstOrDefault(x => x.State == StarterPackState.Obtained && !IsChestDurationExpired(x) && !IsChestRestorationExpired(x));
        }

        public SpecialOffer GetFirstAvailableSpecialOffer(bool ignoreFakeTime = false)
        {
            // Sorting by remaining time puts the offer that expires soonest first; returns null
            // when none is available.
            return GetAvailableSpecialOffers()
                .OrderBy(x => x.GetTimeLeft(ignoreFakeTime))
                .FirstOrDefault();
        }

        public List<SpecialOffer> GetAvailableSpecialOffers()
        {
            // Each call creates and injects fresh SpecialOffer objects.
            return _playerData.StarterPacks.GetReadOnlyData()
                .Where(IsSpecialOfferAvailable)
                .Select(CreateSpecialOffer)
                .ToList();
        }

        public SpecialOffer GetSpecialOffer(string bundleId)
        {
            // Returns null when no record has this bundle id.
            return _playerData.StarterPacks.GetReadOnlyData()
                .Where(o => o.BundleId == bundleId)
                .Select(CreateSpecialOffer)
                .FirstOrDefault();
        }

        public void UpdateSpecialOffersData(string deeplinkId = null)
        {
            _serverManager.Send(new UpdateSpecialOffersRequest(obj =>
            {
                var starterPacksData = ConvertToSpecialOffersData(obj);
                InternalUpdateSpecialOffers(starterPacksData);
            }, deeplinkId));
        }
        
        public void OpenSpecialOfferChest(string bundleId, Action success = null)
        {
            _serverManager.OpenSpecialOfferChest(bundleId, starterPacksData =>
            {
                InternalUpdateSpecialOffers(starterPacksData, success);
            });
        }
        
        public bool IsRewardCanBeApplied(string bundleId)
        {
            var specialOfferSettings = _settings.SpecialOffers.GetSpecialOffer(bundleId);
            var shipIds = _shipyard.GetShipIds();
            
            var isBlocked = false;
            
            // A TopShip entry blocks only when the player owns no ships and the reward grants
            // none, and the loop goes on. Any other id must be granted by the reward or already
            // owned; otherwise the reward is blocked and the loop stops. Example: ModifyShipIds
            // {TopShip}, zero owned ships and no reward ships gives false.
            foreach (var modifyShipId in specialOfferSettings.Reward.ModifyShipIds)
                if (modifyShipId == TopShipCode)
                {
                    if (shipIds.Count == 0 && specialOfferSettings.Reward.ShipIds.Count == 0) // Player hasn't ships
                        isBlocked = true;
                }
                else if (!specialOfferSettings.Reward.ShipIds.Contains(modifyShipId) && !shipIds.Contains(modifyShipId))
                {
                    isBlocked = true;
                    break;
                }

            return !isBlocked;
        }

        public void ObtainSpecialOffer(string starterPackId)
        {
            var shipyardUI = ShipyardUI.Instance;
            // The current slot becomes the purchase target before the purchase starts.
            shipyardUI.BuyIntoSlot = shipyardUI.CurrentSlotIndex;
            _biller.BuyItem(starterPackId);
        }
        
        public bool IsSpecialOfferAvailable(string starterPackId)
        {
            var starterPackData = _playerData.StarterPacks.GetData(starterPackId);
            return IsSpecialOfferAvailable(starterPackData);
        }

        public SpecialOfferSettings GetSpecialOfferSettingsForBundle(string bundleId)
        {
            return _settings.SpecialOffers.Offers.FirstOrDefault(x => x.BundleIds.Contains(bundleId));
        }
        
        public bool IsFakePackExpired(StarterPackData starterPackData)
        {
            var specialOfferSettings = _settings.SpecialOffers.GetSpecialOffer(starterPackData.BundleId);
            // Unlike the other expiry checks, this one compares against the player's server time,
            // not realtime.
            return starterPackData.TimeOfStart + specialOfferSettings.FakePackAvailableTime <= _playerData.ServerTime;
        }
        
        public bool IsChestRestorationExpired(StarterPackData starterPackData)
        {
            if (starterPackData == null)
                return false;
            
            // A null record or an opened chest counts as not expired; otherwise the chest expires
            // once the current realtime reaches its restoration deadline.
            return starterPackData.ChestOpened == false && 
                   starterPackData.ChestRestorationExpiredTime <= _timeService.RealtimeSinceStartup;
        }

        public void ParseData(string input)
        {
            // Stores the parsed data directly without raising SpecialOffersUpdated.
            var responses = CustomSerializer.Deserialize<List<SpecialOfferDataResponse>>(input);
            _playerData.StarterPacks.SetData(ConvertToSpecialOffersData(responses));
        }

        public IEnumerable<StarterPackData> ConvertToSpecialOffersData(IEnumerable<SpecialOfferDataResponse> responses)
        {
            // Each remaining time is added to the current realtime and truncated to long; e.g.
            // realtime 100.7 plus TimeLeft 60 gives 160. The Select is deferred, so realtime is
            // read when the result is enumerated.
            return responses.Select(response => new StarterPackData(
                response.BundleId,
                (long)(_timeService.RealtimeSinceStartup + response.TimeLeft),
                response.State,
                (long)(_timeService.RealtimeSinceStartup + response.ChestRestorationTimeLeft),
                response.ChestOpened,
                (long)(_timeService.RealtimeSinceStartup + response.ChestTimeLeft),
                response.TimeOfStart
            ));
        }

        private void InternalUpdateSpecialOffers(IEnumerable<StarterPackData> starterPacksData, Action success = null)
        {
            // The first available offer is compared before and after storing; a different non-null
            // id means a new offer appeared. Example: none before and offer A after clears the
            // flag. If offers disappear, the flag is left unchanged.
            var prevAvailableSpecialOffer = GetFirstAvailableSpecialOffer();
            var prevId = prevAvailableSpecialOffer?.BundleId;
            
            _playerData.StarterPacks.SetData(starterPacksData);

            var currentAvailableSpecialOffer = GetFirstAvailableSpecialOffer();
            var currentId = currentAvailableSpecialOffer?.BundleId;
            
            if (prevId != currentId && currentId != null) // New available special offer was added
                NewSpecialOfferShown = false;

            // The caller's callback runs before listeners hear about the update.
            success?.Invoke();
            SpecialOffersUpdated.Invoke();
        }

        private bool IsSpecialOfferExpired(StarterPackData starterPackData)
        {
            // An offer expires when the current realtime reaches its deadline.
            return starterPackData.ExpiredTime <= _timeService.RealtimeSinceStartup;
        }
        
        private bool IsChestDurationExpired(StarterPackData starterPackData)
        {
            // A pack already in the ChestExpired state is never reported here as duration-expired.
            return starterPackData.State != StarterPackState.ChestExpired &&
                   starterPackData.ChestExpiredTime <= _timeService.RealtimeSinceStartup;
        }
        
        private bool IsChestAvailable(StarterPackData starterPackData)
        {
            // A chest counts as available when it is obtained, its duration has not run out, and
            // it is unopened with its restoration deadline passed.
            return starterPackData.State == StarterPackState.Obtained &&
                   !IsChestDurationExpired(starterPackData) &&
                   IsChestRestorationExpired(starterPackData);
        }

        private bool IsSpecialOfferAvailable(StarterPackData starterPackData)
        {
            return starterPackData.State == StarterPackState.Available &&
                   !IsSpecialOfferExpired(starterPackData);
        }

        public bool IsOfferObtained(string id)
        {
            return _playerData.StarterPacks.Any(data => data.State == StarterPackState.Obtained && data.BundleId == id);
        }

        public bool IsAnyOfferObtained(List<string> ids)
        {
            // Packs whose chest has expired still count as obtained here.
            return _playerData.StarterPacks.Any(data => 
                data.State.EqualsAnyOf(StarterPackState.Obtained, StarterPackState.ChestExpired) && ids.Contains(data.BundleId));
        }

        private void OnBundlePurchaseEvent(BundlePurchaseEvent args)
        {
            var specialOfferSettings = _settings.SpecialOffers.GetSpecialOffer(args.BundleId);
            // Purchases of bundles that are not special offers are ignored.
            if (specialOfferSettings == null)
                return;

            // A purchase with no matching record is logged, and the event is still raised.
            if (_playerData.StarterPacks.GetData(args.BundleId) == null)
                Debug.LogError($"Starter pack {args.BundleId}, which not exists at player data, was obtained");
            
            SpecialOfferObtained.Invoke(args.BundleId);
        }
        
        private SpecialOffer CreateSpecialOffer(StarterPackData data)
        {
            var specialOfferSettings = _settings.SpecialOffers.GetSpecialOffer(data.BundleId);

            var specialOffer = new SpecialOffer(data, specialOfferSettings);
            // The new offer gets its dependencies from the container before it is returned.
            _instantiator.Inject(specialOffer);
            
            return specialOffer;
        }
        
        public void ShowPopup(SpecialOffer specialOffer, bool checkDeeplink = false, bool autoShow = false)
        {
            // Nothing is shown while this bundle's purchase is still in progress.
            if (specialOffer != null && _biller.IsPurchaseInTransaction(specialOffer.BundleId))
                return;

            var availableSpecialOffers = GetAvailableSpecialOffers();
        
            SpecialOffer offerWithDeeplink = null;
            // A deeplinked offer takes priority over the passed offer and is shown even when
            // specialOffer is null.
            if (checkDeeplink)
                offerWithDeeplink = availableSpecialOffers.FirstOrDefault(x => x.HasDeeplink);
            
            if (offerWithDeeplink != null)
            {
                _popupManager.ShowSpecialOfferPopup(offerWithDeeplink);
                return;
            }
            
            // With more than one available offer, the list popup is shown instead of a single
            // offer.
            if (availableSpecialOffers.Count > 1)
            {
                _popupManager.ShowSpecialOfferListPopup();
                return;
            }
            
            // A null offer with at most one available shows nothing.
            if (specialOffer != null)
            {
                var trackerManager = TrackerManager.Instance;
                
                if (autoShow)
                {
                    // An automatic show clears the new-offer flag and logs the traffic type with
                    // the event; a manual show logs only the offer id.
                    SetNewSpecialOfferShown();
                    
                    trackerManager.PrepareEvent(TrackEventName.TE_OfferShownAuto);
                    trackerManager.AddEventAttribute("OfferID", specialOffer.BundleId);
                    trackerManager.AddEventAttribute("TrafficType", _playerData.ConversionData?.Status);
                    trackerManager.FlushPreparedEvent();
                }
                else
                {
                    trackerManager.PrepareEvent(TrackEventName.TE_OfferShownManual);
                    trackerManager.AddEventAttribute("OfferID", specialOffer.BundleId);
                    trackerManager.FlushPreparedEvent();
                }

                _popupManager.ShowSpecialOfferPopup(specialOffer);
            }
        }
    }
}
