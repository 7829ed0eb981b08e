using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.FreeOffers;
using Data.SpecialOffer;
using Services;
using Zenject;

namespace FreeOffers
{
    /// <summary>
    /// Free offers from the settings, with the player's state from PlayerData.FreeOffersData. An
    /// offer's button shows from ShowButtonLevel to PlayerMaxLevel until it is taken; the offer can
    /// be taken from PlayerMinLevel. Premium offers are only for players who have paid. The chests
    /// of taken offers are this service's chests.
    /// </summary>
    public class FreeOffersService : AbstractChestsService
    {
        public event Action<FreeOfferSettings> FreeOfferAvailable = offer => { };
        public event Action FreeOfferUnavailable = () => { };
        public event Action<FreeOfferSettings> FreeOfferNeedToShow = offer => { };

        [Inject] private readonly PlayerData _playerData;
        [Inject] private readonly ServerManager _serverManager;
        [Inject] private readonly Settings _settings;

        /// <summary>
        /// A level change may open or close offers, so the server is asked for the current state.
        /// </summary>
        [Inject]
        private void OnInject()
        {
            _playerData.PlayerLevelChanged += () => _serverManager.CheckFreeOffers(NotifyState);
        }

        public override ChestSettings GetChestSettings(ChestData chestData)
        {
            return FindChestSettings(chestData);
        }

        protected override List<ChestData> GetChestsData()
        {
            return _playerData.FreeOffersData?.Chests ?? new List<ChestData>();
        }

        public bool IsFreeOfferTaken(FreeOfferSettings offer)
        {
            return _playerData.FreeOffersData?.FreeOffers.Any(x => x.Id == offer.Id && x.Taken) ?? false;
        }

        public bool IsFreeOfferAvailable(FreeOfferSettings offer)
        {
            return IsForPlayer(offer) && _playerData.PlayerLevel >= offer.PlayerMinLevel;
        }

        public FreeOfferSettings GetFirstNeedToShowFreeOffer()
        {
            return _settings.FreeOffers.FreeOffers.FirstOrDefault(x => IsForPlayer(x) && _playerData.PlayerLevel >= x.ShowButtonLevel);
        }

        /// <summary>
        /// onComplete runs after the server has answered, or at once when the offer cannot be taken.
        /// </summary>
        public void TakeAvailableFreeOffer(string id, Action onComplete)
        {
            var offer = _settings.FreeOffers.GetStarterPack(id);
            if (offer == null || !IsFreeOfferAvailable(offer))
            {
                onComplete?.Invoke();
                return;
            }

            _serverManager.TakeFreeOffer(id, () =>
            {
                NotifyState();
                CheckAvailableChests();
            }, onComplete);
        }

        private bool IsForPlayer(FreeOfferSettings offer)
        {
            return !IsFreeOfferTaken(offer)
                   && _playerData.PlayerLevel <= offer.PlayerMaxLevel
                   && (!offer.Premium || _playerData.IsPremium);
        }

        private void NotifyState()
        {
            var offer = GetFirstNeedToShowFreeOffer();
            if (offer == null)
            {
                FreeOfferUnavailable();
                return;
            }

            FreeOfferNeedToShow(offer);
            if (IsFreeOfferAvailable(offer))
            {
                FreeOfferAvailable(offer);
            }
        }
    }
}
