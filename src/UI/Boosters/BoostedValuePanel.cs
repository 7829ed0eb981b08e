/*
 * Shows one module parameter's upgrade value before and after the chosen booster type is applied,
 * and colours the boosted number when the two differ. ConfigureForModule and SetBoosterType each
 * store their input and call RefreshBoostedValue. That method picks the icons by booster type and
 * hands off to one of three refresh methods. Each reads the unboosted value from the parameter's
 * settings and asks the booster service for the boosted one. The panel also refreshes on every
 * booster selection or unselection, so it subscribes in Awake and unsubscribes in OnDestroy.
 */
using Data.Boosters;
using Data.Modules;
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.Boosters
{
    public class BoostedValuePanel : MonoBehaviour
    {
        [SerializeField] private Sprite _softIcon;
        [SerializeField] private Sprite _chipsIcon;
        [SerializeField] private Color _boostedValueDiffColor;
        [SerializeField] private Text _prevValue;
        [SerializeField] private Text _boostedValue;
        [SerializeField] private Image _prevIcon;
        [SerializeField] private Image _boostedIcon;

        [Inject] private Services.BoosterService _boosterService;
        [Inject] private DiContainer _instantiator;

        private ModuleParameterType _moduleParameterType;
        private Module _module;
        private Modules.ModuleParameter _moduleParameter;
        private BoosterType _boosterType;
        private Color _boostedValueDefaultColor;

        private void Awake()
        {
            // Caches the text's own colour so PrintBoostedValue can fall back to it when the
            // boosted value equals the original.
            _boostedValueDefaultColor = _boostedValue.color;

            // Both events go to the same handler, which ignores the booster passed in and
            // recomputes for the stored module and booster type.
            _boosterService.BoosterSelected += OnBoosterSelectionChanged;
            _boosterService.BoosterUnselected += OnBoosterSelectionChanged;
        }

        private void OnDestroy()
        {
            _boosterService.BoosterSelected -= OnBoosterSelectionChanged;
            _boosterService.BoosterUnselected -= OnBoosterSelectionChanged;
        }

        public void ConfigureForModule(Module module, ModuleParameterType moduleParameterType)
        {
            _module = module;
            _moduleParameterType = moduleParameterType;
            // Resolved once here and reused by every refresh. The probability path dereferences
            // _moduleParameter without a null check, so the module must be configured before a
            // probability booster type is set.
            _moduleParameter = _module.GetModuleParameter(_moduleParameterType);

            RefreshBoostedValue();
        }

        public void SetBoosterType(BoosterType boosterType)
        {
            _boosterType = boosterType;
            RefreshBoostedValue();
        }

        private void RefreshBoostedValue()
        {
            // Booster types not listed fall to default and leave texts and icons unchanged.
            // Probability hides both icons, and each price type shows the same currency sprite on
            // both sides.
            switch (_boosterType)
            {
                default:
                    return;
                case BoosterType.ModuleUpgradeProbability:
                    _prevIcon.gameObject.SetActive(false);
                    _boostedIcon.gameObject.SetActive(false);
                    RefreshAsProbability();
                    break;
                case BoosterType.ModuleParameterUpgradeChipsPrice:
                    _prevIcon.gameObject.SetActive(true);
                    _prevIcon.sprite = _chipsIcon;
                    _boostedIcon.gameObject.SetActive(true);
                    _boostedIcon.sprite = _chipsIcon;
                    RefreshAsUpgradeChipsPrice();
                    break;
                case BoosterType.ModuleParameterUpgradeSoftPrice:
                    _prevIcon.gameObject.SetActive(true);
                    _prevIcon.sprite = _softIcon;
                    _boostedIcon.gameObject.SetActive(true);
                    _boostedIcon.sprite = _softIcon;
                    RefreshAsUpgradeSoftPrice();
                    break;
            }
        }

        private void RefreshAsUpgradeSoftPrice()
        {
            // Any null in the chain (parameter, upgrade settings or soft cost) gives 0. Otherwise
            // the cost is evaluated at LevelWithModule and rounded, so 12.4 shows as 12.
            int originalValue = Mathf.RoundToInt(_moduleParameter?.Settings.Upgrade?.SoftCost?.Calculate(_moduleParameter.LevelWithModule) ?? 0);
            _prevValue.text = $"{originalValue}";

            // The service returns the boosted value already as an int, and PrintBoostedValue
            // compares it with originalValue to pick the colour.
            int boostedValue = _boosterService.GetModuleParameterUpgradeValue(_module, _moduleParameterType, _boosterType);
            PrintBoostedValue(originalValue, boostedValue);
        }

        private void RefreshAsUpgradeChipsPrice()
        {
            int originalValue = Mathf.RoundToInt(_moduleParameter?.Settings.Upgrade?.ChipsCost?.Calculate(_moduleParameter.LevelWithModule) ?? 0);
            _prevValue.text = $"{originalValue}";

            int boostedValue = _boosterService.GetModuleParameterUpgradeValue(_module, _moduleParameterType, _boosterType);
            PrintBoostedValue(originalValue, boostedValue);
        }

        private void RefreshAsProbability()
        {
            // Only a missing Upgrade falls back to 0 here; Probability and _moduleParameter are
            // used directly. A probability of 37.6 shows as "38%".
            int originalValue = Mathf.RoundToInt(_moduleParameter.Settings.Upgrade?.Probability.Calculate(_moduleParameter.LevelWithModule) ?? 0);
            _prevValue.text = $"{originalValue}%";

            // Uses the resolved parameter's own Type rather than the stored _moduleParameterType.
            int boostedValue = _boosterService.GetModuleParameterUpgradeValue(_module, _moduleParameter.Type, _boosterType);
            PrintBoostedValue(originalValue, boostedValue, "%");
        }

        private void PrintBoostedValue(int originalValue, int boostedValue, string postFix = "")
        {
            // Equal values keep the default colour, so an unchanged value looks plain. For
            // example, original 150 and boosted 120 prints "120" in the diff colour.
            _boostedValue.text = StringUtil.GetColoredString($"{Mathf.Round(boostedValue)}{postFix}", originalValue == boostedValue ? _boostedValueDefaultColor : _boostedValueDiffColor);
        }

        private void OnBoosterSelectionChanged(BoosterSettings obj)
        {
            RefreshBoostedValue();
        }
    }
}
