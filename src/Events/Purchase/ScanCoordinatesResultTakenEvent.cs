/*
 * Reports that a coordinates scan result was taken, with the coordinates id and granted resources;
 * the list reference is kept as given, so later changes show through.
 */
using System.Collections.Generic;
using GameResources;

namespace Events.Purchase
{
    public class ScanCoordinatesResultTakenEvent : EventManager.IEvent
    {
        public long CoordinatesId { get; }
        public List<GameResource> GrantedResources { get; }

        public ScanCoordinatesResultTakenEvent(
            long coordinatesId,
            List<GameResource> grantedResources
        )
        {
            GrantedResources = grantedResources;
            CoordinatesId = coordinatesId;
        }
    }
}
