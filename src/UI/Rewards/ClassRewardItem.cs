using System;
using GameResources;

namespace UI.Rewards
{
    /// <summary>
    /// Reward card for plain resources; schemes and coordinates have their own card types.
    /// </summary>
    public class ClassRewardItem : BaseClassRewardItem
    {
        internal void Setup(GameResource resource)
        {
            var type = resource.GameResourceType;
            // These two types are rejected because they need extra fields this card lacks.
            if (type == GameResourceType.ShipScheme || type == GameResourceType.GalacticCoordinates)
            {
                throw new ArgumentNullException("type", "ShipSchemes and GalacticCoordinates are not allowed!");
            }
            
            var data = _gameResourceService.GetResourceVisualData(resource, true);

            SetupInternal(resource, data, true);
        }
    }
}
