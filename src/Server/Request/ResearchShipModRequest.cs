/*
 * Researches one mod of a ship by adding the mod index to the base ship research request. The base
 * completion stores schemes and runs the callback, then calls this class's analytics, which
 * reports the mod's scheme cost from the blueprint.
 */
using System;
using Data;
using Server.Response;
using UnityEngine;
using Zenject;

namespace Server.Request
{
    public class ResearchShipModRequest : ResearchShipRequest
    {
        private readonly int _modIndex;

        public override string UrlExtension
        {
            get { return "ResearchShipMod"; }
        }

        public ResearchShipModRequest(string shipId, int modIndex, Action onComplete = null)
            : base(shipId, onComplete)
        {
            Parameters["mod"] = modIndex.ToString();
            _modIndex = modIndex;
        }

        protected override void SendAnalytics()
        {
            // The index must be in range for the blueprint's Mods, or this lookup throws after the
            // schemes were already stored.
            var mod = BlueprintDatabase.GetBlueprint(ShipId).Mods[_modIndex];
            TrackerManager.PrepareEvent(TrackEventName.TE_ResearchMod);
            TrackerManager.AddEventAttribute("Ship", ShipId);
            TrackerManager.AddEventAttribute("ModLvl", _modIndex);
            TrackerManager.AddEventAttribute("SchemaName", ShipId);
            TrackerManager.AddEventAttribute("SchemaCount", mod.SchemeCost);
            TrackerManager.AddCurrentLevel();
            TrackerManager.FlushPreparedEvent();
        }
    }
}
