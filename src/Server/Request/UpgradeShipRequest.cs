/*
 * Buys a ship mod by index for a slot, optionally for the support ship. On completion the new hard
 * balance is read from the reply, the amount spent is its gap from the stored balance, and the
 * stored balance is replaced before a ShipUpgradeEvent is sent. Purchase analytics reads the
 * shipyard's current slot build data rather than the slot passed in, and reports the mod level as
 * the index plus one.
 */
using System;
using System.Collections.Generic;
using Data;
using Extensions;
using Serializer;
using Zenject;

namespace Server.Request
{
    public class UpgradeShipRequest : BaseRequest
    {
        private const string NewHardValueResponseKey = "newHardValue";
        
        [Inject] private readonly PlayerData _playerData;
        [Inject] private Shipyard _shipyard;
        
        private readonly int _modIndex;
        private readonly bool _forSupport;
        
        public override string UrlExtension => "UpgradeShip";
        
        public override bool NeedsLoadingPopup { get; } = true;

        public UpgradeShipRequest(int slot, int modIndex, bool forSupport)
        {
            _modIndex = modIndex;
            _forSupport = forSupport;
            Parameters[SlotParam] = slot.ToString();
            Parameters["upgrade"] = modIndex.ToString();
            
            if (forSupport)
            {
                Parameters["support"] = true.ToString();
            }
        }

        public override void OnComplete(string result)
        {
            var json = CustomSerializer.Deserialize<Dictionary<string, object>>(result);
            // When the reply has no new hard value, the stored balance is kept and hardUsed comes
            // out 0; e.g. stored 120 and reply 100 give hardUsed 20.
            var newHardValue = json.ContainsKey(NewHardValueResponseKey) 
                ? Convert.ToInt32(json[NewHardValueResponseKey]) 
                : _playerData.HardCurrency;
            
            int hardUsed = _playerData.HardCurrency - newHardValue;
            _playerData.HardCurrency = newHardValue;
            // Success is set true on every completion, and the soft balance is passed through
            // unchanged.
            EventManager.Send(new ShipUpgradeEvent(_modIndex)
            {
                Success = true,
                NewSoftValue = _playerData.SoftCurrency,
                NewHardValue = newHardValue,
                HardUsed = hardUsed
            });
            // ModLvl is 1-based: index 0 is reported as level 1.
            SendPurchaseEvents(hardUsed, _modIndex + 1);
        }

        public override void OnError(string error)
        {
        }
        
        private void SendPurchaseEvents(int hardUsed, int modLevel)
        {
            ShipBuildData shipBuilding = _shipyard.CurrentSlotData.CurrentBuildData;
            string ship = shipBuilding.Main.Blueprint;
            
            AnalyticsManager.Instance.TrackCurrencyUse("ModPurchase", hardUsed, 0, ship, false);
            var trackerManager = TrackerManager.Instance;
            var trackEventName = _forSupport ? TrackEventName.TE_SupportShipModPurchase : TrackEventName.TE_CoreClassShipModPurchase;
            trackerManager.PrepareEvent(trackEventName);
            trackerManager.AddEventAttribute("Ship", ship);
            trackerManager.AddEventAttribute("ModLvl", modLevel);
            if (_forSupport)
            {
                // Support purchases also report the first support ship's blueprint.
                trackerManager.AddEventAttribute("SupportShip", shipBuilding.FirstSupport.Blueprint);
            }
            trackerManager.AddEventAttribute("CelestiumCost", hardUsed);
            trackerManager.AddCurrentLevel();
            trackerManager.FlushPreparedEvent();
        }
    }
}
