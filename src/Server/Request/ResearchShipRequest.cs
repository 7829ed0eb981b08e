/*
 * Researches a ship behind a loading popup, stores the returned scheme data on the player, runs
 * the optional callback, then sends research tracking through a virtual hook that subclasses
 * replace.
 */
using System;
using Data;
using Server.Response;
using UnityEngine;
using Zenject;

namespace Server.Request
{
    public class ResearchShipRequest : BaseRequest<ShipSchemesData>
    {
        [Inject] private PlayerData _player;
        /// <summary>
        /// Protected so subclass analytics can look up blueprints too.
        /// </summary>
        [Inject] protected BlueprintDatabase BlueprintDatabase;
        
        private readonly Action _onComplete;
        /// <summary>
        /// Kept beside the parameter so analytics can name the ship and find its blueprint.
        /// </summary>
        protected readonly string ShipId;

        public override string UrlExtension
        {
            get { return "ResearchShip"; }
        }

        public override bool NeedsLoadingPopup { get { return true; } }

        public ResearchShipRequest(string shipId, Action onComplete = null)
        {
            Parameters["shipId"] = shipId;
            ShipId = shipId;
            _onComplete = onComplete;
        }

        protected override void OnComplete(ShipSchemesData response)
        {
            // Schemes are stored and the callback runs before analytics, so neither waits on the
            // tracking step.
            _player.ShipSchemes = response;
            _onComplete?.Invoke();
            SendAnalytics();
        }

        protected virtual void SendAnalytics()
        {
            var cost = BlueprintDatabase.GetBlueprint(ShipId).SchemeCost;
            TrackerManager.PrepareEvent(TrackEventName.TE_ResearchShip);
            TrackerManager.AddEventAttribute("Ship", ShipId);
            TrackerManager.AddEventAttribute("SchemaName", ShipId);
            TrackerManager.AddEventAttribute("SchemaCount", cost);
            TrackerManager.AddCurrentLevel();
            TrackerManager.FlushPreparedEvent();
        }
    }
}
