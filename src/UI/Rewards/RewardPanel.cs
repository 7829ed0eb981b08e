/*
 * Builds the reward screen from a RewardSettings: a main reward shown as a plain sprite, a flying
 * demo ship or a module icon, a description, and bonus tiles under _bonusesRoot. SetRewardSettings
 * picks the description text, then SetMainReward stores the settings and sets up the main view,
 * then AddBonuses adds tiles. Tiles are created through the DI container for hard and soft
 * currency, modules, ships and ship modifications, skipping excluded entries and entries already
 * shown as the main reward. AddToBonuses can append chest tiles later, and SkipAnimation forwards
 * to the flight panel.
 */
using Data;
using Data.Modules;
using Data.SpecialOffer;
using DG.Tweening;
using JetBrains.Annotations;
using ShipBuilding.Modules;
using UI.Popup;
using UI.Tweens;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Rewards
{
    public class RewardPanel : MonoBehaviour
    {
        private const string SimpleIconsPath = "SpecialOffers/";
        [SerializeField]
        private DemonstrativeFlightPanel _demonstrativeFlightPanel = null;
        [SerializeField] 
        private RectTransform _scanLine = null;
        [SerializeField]
        private ShipPropertiesPanel _shipPropertiesPanel = null;
        [SerializeField]
        private GameObject _bonusesPanelRoot = null;
        [SerializeField]
        private DOTweenAnimation _titleShowAnimation = null;
        [SerializeField]
        private Text _description = null;
        [SerializeField]
        private Text _descriptionForCurrency = null;
        [SerializeField]
        private Transform _mainRewardImageRoot = null;
        [SerializeField]
        private Image _mainRewardImage = null;
        [SerializeField]
        private GameObject _mainRewardInfoButton = null;
        [SerializeField]
        private GameObject _mainRewardRawImageRoot = null;
        [SerializeField]
        private AmountBonusPanel _softBonusPrefab = null;
        [SerializeField]
        private AmountBonusPanel _hardBonusPrefab = null;
        [SerializeField]
        private ModuleBonusPanel _moduleBonusPanel = null;
        [SerializeField]
        private ChestBonusPanel _chestBonusPanel = null;
        [SerializeField]
        private ShipBonusPanel _shipBonusPanel = null;
        [SerializeField]
        private ShipModificationBonusPanel _shipModificationsBonusPanel = null;
        [SerializeField]
        private RectTransform _bonusesRoot = null;
        [Inject]
        private readonly Localizer _localizer = null;
        [Inject]
        private readonly DiContainer _instantiator = null;
        [Inject]
        private readonly BlueprintDatabase _blueprintDatabase = null;
        [Inject]
        private readonly PopupManager _popupManager = null;
        [Inject]
        private readonly ShipService _shipService = null;
        [Inject]
        private readonly PlayerData _playerData = null;
        /// <summary>
        /// Assigned in SetMainReward. OnMainRewardClick reads it, so clicks must come after
        /// SetRewardSettings.
        /// </summary>
        private RewardSettings _rewardSettings;

        public void SetRewardSettings(RewardSettings rewardSettings)
        {
            // A SimpleIcon reward shows its soft currency amount with group separators instead of
            // a localized description. Example: 12500 becomes "12,500" in an English culture.
            var simpleIcon = rewardSettings.MainIconType == MainIconType.SimpleIcon;
            _description.gameObject.SetActive(!simpleIcon);
            _descriptionForCurrency.gameObject.SetActive(simpleIcon);
            if (simpleIcon)
            {
                _descriptionForCurrency.text =  rewardSettings.SoftCurrency.ToString("N0");
            }
            else
            {
                _description.text = _localizer.Convert(rewardSettings.DescriptionId);
            }

            SetMainReward(rewardSettings);
            AddBonuses(rewardSettings);
        }

        public void AddToBonuses(ChestSettings chest)
        {
            // Created through the container so the tile's injected fields are filled.
            // worldPositionStays false keeps the prefab's local layout under the new parent.
            var chestBonus = _instantiator.InstantiatePrefabForComponent<ChestBonusPanel>(_chestBonusPanel);
            chestBonus.transform.SetParent(_bonusesRoot, false);
            chestBonus.SetChestSettings(chest);
            // Turns the bonus row on even if AddBonuses left it hidden.
            _bonusesPanelRoot.SetActive(true);
            AddRangeTriggerToAnimation(chestBonus);
        }

        [UsedImplicitly]
        public void OnMainRewardClick()
        {
            // Only module main rewards open an info popup; other main rewards ignore the click.
            if (_rewardSettings.MainIconType != MainIconType.ModuleId)
            {
                return;
            }

            _popupManager.ShowSimpleModuleInfo(ModuleDatabase.Instance.GetModulePrefab(_rewardSettings.MainIcon));
        }

        private void SetMainReward(RewardSettings rewardSettings)
        {
            _rewardSettings = rewardSettings;
            switch (_rewardSettings.MainIconType)
            {
                case MainIconType.SimpleIcon:
                    // Loads the sprite from Resources under the SpecialOffers/ prefix plus the id.
                    // Resources.Load returns null if nothing is found.
                    _mainRewardImage.sprite = Resources.Load<Sprite>(SimpleIconsPath + _rewardSettings.MainIcon);
                    
                    _mainRewardImage.gameObject.SetActive(true);
                    _mainRewardImageRoot.gameObject.SetActive(true);
                    _mainRewardRawImageRoot.gameObject.SetActive(false);
                    _mainRewardInfoButton.SetActive(false);

                    _shipPropertiesPanel.gameObject.SetActive(false);
                    // Image-based main rewards play the title now. In the ShipId case the title is
                    // played by the flight panel during the flight instead.
                    _titleShowAnimation.DOPlay();
                    break;
                case MainIconType.ShipId:
                    _mainRewardImageRoot.gameObject.SetActive(false);
                    _mainRewardRawImageRoot.SetActive(true);
                    _mainRewardInfoButton.SetActive(false);

                    _shipPropertiesPanel.gameObject.SetActive(true);
                
                    // A mask of -1 loads the ship with all bits set when the main ship also
                    // appears in ModifyShipIds; otherwise 0 is passed.
                    var modMask = _rewardSettings.ModifyShipIds.Contains(_rewardSettings.MainIcon) ? -1 : 0;
                    // Rebuilds the layout immediately so the RectTransforms in this panel have
                    // up-to-date positions before the flight starts.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(GetComponent<RectTransform>());
                    var ship = _demonstrativeFlightPanel.StartShipFlow(_rewardSettings.MainIcon, _playerData.ModulesData,
                        modMask);
                    _shipPropertiesPanel.SetShip(ship);
                    break;
                case MainIconType.ModuleId:
                    var module = ModuleDatabase.Instance.GetModulePrefab(_rewardSettings.MainIcon);
                    _mainRewardImage.sprite = module.Icon;
                    
                    _mainRewardImageRoot.gameObject.SetActive(true);
                    _mainRewardRawImageRoot.SetActive(false);
                    _mainRewardInfoButton.SetActive(true);

                    _shipPropertiesPanel.gameObject.SetActive(false);
                    _titleShowAnimation.DOPlay();
                    break;
            }
        }

        private void AddBonuses(RewardSettings rewardSettings)
        {
            var hasBonuses = false;
            // Hard currency is always listed when non-zero. Soft currency is skipped for
            // SimpleIcon rewards because the description already shows it.
            if (rewardSettings.HardCurrency != 0)
            {
                var bonus = AddAmountBonus(_hardBonusPrefab, rewardSettings.HardCurrency);
                hasBonuses = true;
                AddRangeTriggerToAnimation(bonus);
            }

            if (rewardSettings.SoftCurrency != 0 && rewardSettings.MainIconType != MainIconType.SimpleIcon)
            {
                var bonus = AddAmountBonus(_softBonusPrefab, rewardSettings.SoftCurrency);
                hasBonuses = true;
                AddRangeTriggerToAnimation(bonus);
            }

            foreach (var module in rewardSettings.ModuleIds)
            {
                // Modules are skipped if excluded, or if they are the main module reward.
                if (rewardSettings.ExcludeFromBonuses.Contains(module))
                    continue;
                if (rewardSettings.MainIconType == MainIconType.ModuleId && module == rewardSettings.MainIcon)
                    continue;

                var moduleBonus = _instantiator.InstantiatePrefabForComponent<ModuleBonusPanel>(_moduleBonusPanel);
                moduleBonus.SetModule(module);
                moduleBonus.transform.SetParent(_bonusesRoot, false);
                hasBonuses = true;
                AddRangeTriggerToAnimation(moduleBonus);
            }

            foreach (string shipId in rewardSettings.ShipIds)
            {
                // Ships are skipped if excluded, or if they are the main ship reward.
                if (rewardSettings.ExcludeFromBonuses.Contains(shipId))
                    continue;
                if (rewardSettings.MainIconType == MainIconType.ShipId && shipId == rewardSettings.MainIcon)
                    continue;

                var shipBonus = _instantiator.InstantiatePrefabForComponent<ShipBonusPanel>(_shipBonusPanel);
                shipBonus.SetShip(shipId);
                shipBonus.transform.SetParent(_bonusesRoot, false);
                hasBonuses = true;
                AddRangeTriggerToAnimation(shipBonus);
            }

            foreach (var shipId in rewardSettings.ModifyShipIds)
            {
                if (rewardSettings.ExcludeFromBonuses.Contains(shipId))
                    continue;
                // A modified ship is skipped if excluded, or only when the main reward is a
                // SimpleIcon with that same id.
                if (rewardSettings.MainIconType == MainIconType.SimpleIcon && shipId == rewardSettings.MainIcon)
                    continue;

                var shipModifyBonus =
                    _instantiator.InstantiatePrefabForComponent<ShipModificationBonusPanel>(_shipModificationsBonusPanel);
                shipModifyBonus.SetShip(shipId);
                shipModifyBonus.transform.SetParent(_bonusesRoot, false);
                hasBonuses = true;
                AddRangeTriggerToAnimation(shipModifyBonus);
            }
            
            // The row is shown only if at least one tile was added. Example: a SimpleIcon main
            // reward with soft currency only adds nothing, so the row stays hidden.
            _bonusesPanelRoot.SetActive(hasBonuses);
        }

        /// <summary>
        /// One generic helper serves both the hard and soft prefabs. It returns the tile's
        /// transform so the caller can attach the scan trigger.
        /// </summary>
        private Transform AddAmountBonus<T>(T prefab, int amount) where T : AmountBonusPanel
        {
            var bonus = _instantiator.InstantiatePrefabForComponent<T>(prefab);
            bonus.SetAmount(amount);
            bonus.transform.SetParent(_bonusesRoot, false);
            return bonus.transform;
        }

        private void AddRangeTriggerToAnimation(Component target)
        {
            // Passes the scan line to the tile's DOSequenceRangeTrigger when the tile has one.
            target.GetComponent<DOSequenceRangeTrigger>()?.SetTrigger(_scanLine);
        }

        public void SkipAnimation()
        {
            _demonstrativeFlightPanel.StopAnimation();
        }
    }
}
