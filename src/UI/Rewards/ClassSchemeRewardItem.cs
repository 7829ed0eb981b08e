/*
 * Reward card for ship schemes. Setup looks up the blueprint by the resource's item id, shows the
 * blueprint's localized base name and special description, then fills the shared card fields.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Rewards
{
    public class ClassSchemeRewardItem : BaseClassRewardItem
    {
        [SerializeField]
        private Text _shipName;
        
        [SerializeField]
        private Text _mkLabel;

        [Inject]
        private readonly Data.BlueprintDatabase _blueprintDatabase;

        public void Setup(GameResources.GameResource resource)
        {
            if (resource.GameResourceType != GameResources.GameResourceType.ShipScheme)
            {
                // Other resource types throw, so callers must choose this card only for schemes.
                throw new ArgumentNullException("type", "Only ShipSchemes allowed!");
            }
            var data = _gameResourceService.GetResourceVisualData(resource, true);

            var blueprint = _blueprintDatabase.GetBlueprint(resource.ItemId);
            _shipName.text = blueprint.GetLocalizedBaseName();
            _mkLabel.text = blueprint.GetLocalizedSpecialDescription();
            SetupInternal(resource, data, true);
        }
    }
}
