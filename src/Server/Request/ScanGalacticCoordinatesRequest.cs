/*
 * Handles the server reply to scanning a set of galactic coordinates. The reply is parsed into a
 * key/value map, and loot-table results are passed to the resource fetcher. Any granted resources
 * are then announced through an event and summed up for analytics. The constructor keeps the
 * coordinates id both as a request parameter and in a field, so the completion event can carry it.
 * The settings object is read only for analytics, as the scan cost and lootbox id. When the reply
 * has no granted-resources entry, no event is sent, but analytics still runs with an empty list,
 * so every reward total is 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data.Fetchers;
using Events.Purchase;
using GalaxyExploration;
using GameResources;
using Tracking;
using Zenject;

namespace Server.Request
{
    public class ScanGalacticCoordinatesRequest : BaseRequest
    {
        private const string GrantedResourcesKey = "grantedResources";
        /// <summary>
        /// Number of booster slots the booster analytics event reports: extra boosters past two are
        /// dropped, and missing ones are filled with the placeholder.
        /// </summary>
        private const int BoostersLimit = 2;

        /// <summary>
        /// Placeholder reported for empty booster slots; only its ItemId is set here.
        /// </summary>
        private static readonly GameResource BoosterNone = new GameResource
        {
            ItemId = "NONE",
        };
        
        [Inject] private readonly GameResourceFetcher _gameResourceFetcher;

        private readonly long _id;
        private readonly GalacticCoordinatesSettings _settings;
        
        public ScanGalacticCoordinatesRequest(long id, GalacticCoordinatesSettings settings)
        {
            Parameters["coordinatesId"] = id.ToString();
            _id = id;
            _settings = settings;
        }
        
        public override string UrlExtension => "ScanGalacticCoordinates";

        public override bool NeedsLoadingPopup => false;

        public override void OnComplete(string result)
        {
            var collection = BaseRequest.Deserialize<Dictionary<string, object>>(result);
            
            // Runs on the whole map before the granted list is read, whether or not granted
            // resources are present.
            _gameResourceFetcher.FetchLootTableResult(collection);
            List<GameResource> grantedResources;
            // The entry is read as a JSON string and deserialized into resources in a second step.
            if (collection.TryGetValue(GrantedResourcesKey, out string resourcesJson))
            {
                grantedResources = BaseRequest.Deserialize<List<GameResource>>(resourcesJson);
                EventManager.Send(new ScanCoordinatesResultTakenEvent(_id, grantedResources));
            }
            else
            {
                grantedResources = new List<GameResource>();
            }
            SendAnalytics(grantedResources);
        }

        public override void OnError(string error)
        {
        }

        private void SendAnalytics(List<GameResource> grantedResources)
        {
            // Sums Count over every granted entry of one type; e.g. two Credit entries of 50 and
            // 30 give 80, and a type with no entries gives 0.
            int ResourceSum(GameResourceType gameResourceType)
            {
                return grantedResources.Where(r => r.GameResourceType == gameResourceType).Sum(r => r.Count);
            }

            int credit = ResourceSum(GameResourceType.Credit);
            int celestium = ResourceSum(GameResourceType.Celestium);
            int chip = ResourceSum(GameResourceType.Chip);
            int goldChip = ResourceSum(GameResourceType.GoldChip);

            string idLootBox = _settings.Id;
            TrackerManager
                .Create(TrackEventName.TE_ScanLootbox)
                .AddAttribute("ScanEnergyCost", _settings.ScanningCost)
                .AddAttribute("ID Lootbox", idLootBox)
                .AddAttribute("RewardCredits", credit)
                .AddAttribute("RewardChip", chip)
                .AddAttribute("RewardGoldChip", goldChip)
                .AddCurrentLevel()
                .Flush();

            // Credit and celestium totals also go to currency accrual, though celestium is not an
            // attribute of the scan event above.
            AnalyticsManager.Instance.TrackCurrencyAccrual(credit, celestium);

            // Only the first ship scheme entry is reported; Find returns null when there is none,
            // which skips this event.
            GameResource schemeResource = grantedResources.Find(g => g.GameResourceType == GameResourceType.ShipScheme);
            if (schemeResource != null)
            {
                TrackerManager
                    .Create(TrackEventName.TE_ScanLootboxRewardSchema)
                    .AddAttribute("ID Lootbox", idLootBox) 
                    .AddAttribute("SchemaName", schemeResource.ItemId)
                    .AddAttribute("SchemaCount", schemeResource.Count)
                    .AddCurrentLevel()
                    .Flush();
            }

            List<GameResource> boosters = grantedResources.FindAll(r => r.GameResourceType == GameResourceType.Booster);
            if (boosters.Count > 0)
            {
                var builder = TrackerManager
                    .Create(TrackEventName.TE_ScanLootboxRewardBoosters)
                    .AddAttribute("ID Lootbox", idLootBox);

                // Fills exactly BoostersLimit numbered slots: with one booster granted, Booster1
                // carries it and Booster2 carries "NONE"; with three, the third is not reported.
                for (int i = 0; i < BoostersLimit; i++)
                {
                    string paramName = "Booster" + (i + 1);
                    GameResource booster = i < boosters.Count ? boosters[i] : BoosterNone;
                    builder
                        .AddAttribute(paramName, booster.ItemId)
                        .AddAttribute(paramName + "Count", booster.Count);
                }

                builder.AddCurrentLevel();
                builder.Flush();
            }
        }
    }
}
