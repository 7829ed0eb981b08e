/*
 * One booster card: name, icon, owned count, effect text, and select/unselect buttons that act
 * through the booster service. SetBoosterPanelData stores the data and runs all three refreshes.
 * Later, the service's selection events rerun only RefreshSelectable, so count and effect stay as
 * set until new data arrives. Selecting is gated by the same two service checks that decide
 * whether the select button is interactable. Every refresh and click handler returns early when no
 * panel data has been set.
 */
using System;
using System.Linq;
using Data;
using Data.Boosters;
using UI.Buttons;
using Utils.Localization;
using Zenject;
using UnityEngine;
using UnityEngine.UI;
using UI.Icons;

namespace UI.Boosters
{
    public class BoosterPanel : MonoBehaviour
    {
        [SerializeField] private Sprite _softIcon;
        [SerializeField] private Sprite _chipsIcon;
        [SerializeField] private EnhancedButton _selectButton;
        [SerializeField] private EnhancedButton _unselectButton;
        [SerializeField] private Text _count;
        [SerializeField] private Text _name;
        [SerializeField] private Text _effect;
        [SerializeField] private BoosterIcon _icon;
        [SerializeField] private Image _effectIcon;

        [Inject] private PlayerData _playerData;
        [Inject] private Localizer _localizer;
        [Inject] private Services.BoosterService _boosterService;

        private BoosterPanelData _boosterPanelData;

        private void Awake()
        {
            _selectButton.onClick.AddListener(SelectBooster);
            _unselectButton.onClick.AddListener(UnselectBooster);

            // Subscriptions made here are removed in OnDestroy, so the service holds no handler
            // for a destroyed panel.
            _boosterService.BoosterSelected += OnBoosterSelectionChanged;
            _boosterService.BoosterUnselected += OnBoosterSelectionChanged;
        }

        private void OnDestroy()
        {
            _boosterService.BoosterSelected -= OnBoosterSelectionChanged;
            _boosterService.BoosterUnselected -= OnBoosterSelectionChanged;
        }

        public void SetBoosterPanelData(BoosterPanelData boosterPanelData)
        {
            _boosterPanelData = boosterPanelData;

            BoosterSettings boosterSettings = _boosterPanelData.BoosterSettings;

            // Names come from the booster id: id 7 gives "BoosterPanel7" and
            // "BoosterPanel7_SelectButton", which makes each card and its select button distinct
            // in the hierarchy.
            string boosterPanelObjName = "BoosterPanel" + boosterSettings.Id;
            name = boosterPanelObjName;
            _selectButton.gameObject.name = boosterPanelObjName + "_SelectButton";

            _name.text = _localizer.Convert(boosterSettings.Name);
            _name.color = boosterSettings.GetColor();
            _icon.SetBoosterSettings(boosterSettings);

            // Each refresh reads only _boosterPanelData and the injected services, so their order
            // does not matter.
            RefreshCount();
            RefreshEffect();
            RefreshSelectable();
        }

        private void SelectBooster()
        {
            BoosterSettings boosterSettings = _boosterPanelData?.BoosterSettings;
            if (boosterSettings == null)
            {
                return;
            }

            // The booster must be selectable for its id and type, and the module parameter's value
            // must still be boostable. This is checked again on click because the button's
            // interactable flag is only updated on selection events and new data.
            bool canBeSelected = _boosterService.CanBoosterBeSelected(boosterSettings.Id, boosterSettings.Type) 
                && _boosterService.IsValueCanBeBoosted(_boosterPanelData.Module, _boosterPanelData.ModuleParameterType, boosterSettings.Type);
            
            if (canBeSelected)
            {
                _boosterService.SelectBooster(boosterSettings);
            }
        }

        private void UnselectBooster()
        {
            BoosterSettings boosterSettings = _boosterPanelData?.BoosterSettings;
            if (boosterSettings == null)
            {
                return;
            }

            // Unselecting goes by id alone, with no extra check.
            _boosterService.UnselectBooster(boosterSettings.Id);
        }

        private void RefreshEffect()
        {
            BoosterSettings boosterSettings = _boosterPanelData?.BoosterSettings;
            if (boosterSettings == null)
            {
                return;
            }

            string postFix = "";
            // Probability effects get a "%" suffix and no icon. Price effects show their currency
            // icon and no suffix. Any other type leaves the icon as it was and uses no suffix.
            switch (boosterSettings.Type)
            {
                case BoosterType.ModuleUpgradeProbability:
                    _effectIcon.gameObject.SetActive(false);
                    postFix = "%";
                    break;
                case BoosterType.ModuleParameterUpgradeChipsPrice:
                    _effectIcon.gameObject.SetActive(true);
                    _effectIcon.sprite = _chipsIcon;
                    break;
                case BoosterType.ModuleParameterUpgradeSoftPrice:
                    _effectIcon.gameObject.SetActive(true);
                    _effectIcon.sprite = _softIcon;
                    break;
            }

            _effect.text = PrintWithPlus(_boosterPanelData.BoosterEffectValue) + postFix;
        }

        private static string PrintWithPlus(float value)
        {
            // Written as !(value > 0) so zero, negatives and NaN print as they are. For example, 5
            // becomes "+5", -3 stays "-3" and 0 stays "0".
            if (!(value > 0))
            {
                return $"{value}";
            }

            return $"+{value}";
        }

        private void RefreshCount()
        {
            BoosterSettings boosterSettings = _boosterPanelData?.BoosterSettings;
            if (boosterSettings == null)
            {
                return;
            }

            // Takes the count of the first owned entry with this id. If the player has no entry,
            // the count shows 0.
            int count = _playerData.Boosters.Boosters.FirstOrDefault(x => x.Id == boosterSettings.Id)?.Count ?? 0;
            _count.text = $"{count}";
        }

        private void RefreshSelectable()
        {
            BoosterSettings boosterSettings = _boosterPanelData?.BoosterSettings;
            if (boosterSettings == null)
            {
                return;
            }

            bool canBeSelected = _boosterService.CanBoosterBeSelected(boosterSettings.Id, boosterSettings.Type) 
                && _boosterService.IsValueCanBeBoosted(_boosterPanelData.Module, _boosterPanelData.ModuleParameterType, boosterSettings.Type);
            
            bool isSelected = _boosterService.IsBoosterSelected(boosterSettings.Id);

            // Exactly one of the two buttons is visible. Only the select button's interactable
            // flag is driven, so the unselect button stays clickable whenever it is shown.
            _selectButton.gameObject.SetActive(!isSelected);
            _unselectButton.gameObject.SetActive(isSelected);
            _selectButton.interactable = canBeSelected;
        }

        private void OnBoosterSelectionChanged(BoosterSettings boosterSettings)
        {
            // Runs for any booster's change, not only this card's, because the argument is
            // ignored.
            RefreshSelectable();
        }
    }
}
