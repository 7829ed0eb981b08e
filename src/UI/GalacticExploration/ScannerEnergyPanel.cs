/*
 * Shows scanner energy as a row of unit images, a current/max label, a recharge button and a
 * restoration countdown. Awake subscribes to player galaxy-exploration changes, builds one unit
 * per maximum energy and draws the current amount. Energy changes redraw the units and restart the
 * countdown, and SelectGalactic redraws them for a new scan cost. SetEnergyAmount colors each unit
 * by whether it is held, would be spent by the selected scan, or is missing for that scan.
 */
using System.Collections;
using System.Collections.Generic;
using Data;
using DG.Tweening;
using GalaxyExploration;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.GalacticExploration
{
    public class ScannerEnergyPanel : MonoBehaviour
    {
        [SerializeField] private Color _normalUnitColor;
        [SerializeField] private Color _emptyUnitColor;
        [SerializeField] private Color _notEnoughEnergyColor = Color.red;
        [SerializeField] private Transform _unitsContainer;
        [SerializeField] private Image _unitPrefab;
        [SerializeField] private Button _rechargeButton;
        [SerializeField] private Text _restorationInTime;
        [SerializeField] private Text _currentAmount;
        [SerializeField] private GameObject _restorationTimeRoot;
        [SerializeField] private float _energyCostDuration = 1f;
        [Inject] private readonly Settings _settings;
        [Inject] private readonly PlayerData _playerData;
        [Inject] private readonly PopupManager _popupManager;
        [Inject] private readonly GalaxyExplorationService _galaxyExplorationService;

        private Tween _progressTween;
        /// <summary>
        /// One image per maximum energy unit, rebuilt by InitializeEnergyIndicator.
        /// </summary>
        private List<Image> _progressUnits = new List<Image>();
        private GalacticCoordinatesSettings _selectedGalactic;
        private Coroutine _restorationTimerCoroutine;
        
        private void Awake()
        {
            _playerData.GalaxyExplorationDataChanged += OnGalaxyExplorationDataChanged;
            _rechargeButton.onClick.AddListener(Recharge);
            InitializeEnergyIndicator();
            RefreshProgress();
        }

        public void SelectGalactic(GalacticCoordinatesSettings galacticCoordinatesSettings)
        {
            _selectedGalactic = galacticCoordinatesSettings;
            RefreshProgress();
        }

        private void OnEnable()
        {
            StartRestorationTimer();
        }

        private void OnDestroy()
        {
            _playerData.GalaxyExplorationDataChanged -= OnGalaxyExplorationDataChanged;
        }
        
        private void Recharge()
        {
            _popupManager.ShowRefillEnergyPopup();
        }

        private void StartRestorationTimer()
        {
            // Stops any running countdown so only one coroutine updates the label.
            if (_restorationTimerCoroutine != null)
                StopCoroutine(_restorationTimerCoroutine);
            _restorationTimerCoroutine = StartCoroutine(UpdateRestorationTimer());
        }

        private IEnumerator UpdateRestorationTimer()
        {
            int seconds;
            // Loops while the service reports seconds left. The label changes only while energy is
            // not full, and ticks use real time, so the time scale does not slow them.
            while ((seconds = _galaxyExplorationService.GetSecondsToReset()) > 0)
            {
                if (!_galaxyExplorationService.IsEnergyFull())
                    _restorationInTime.text = StringUtil.TimeToString(seconds);
                yield return new WaitForSecondsRealtime(1f);
            }
            _restorationTimerCoroutine = null;
        }

        private void OnGalaxyExplorationDataChanged(GalaxyExplorationDataChangedEventArgs eventArgs)
        {
            if (!eventArgs.ScannerEnergyChanged)
                return;
            RefreshProgress();
            StartRestorationTimer();
        }

        private void InitializeEnergyIndicator()
        {
            foreach (var unit in _progressUnits)
            {
                // Clears any earlier units before building a fresh set from the maximum count.
                Destroy(unit.gameObject);
            }
            _progressUnits = new List<Image>();
            for (var i = 0; i < _settings.GalaxyExploration.ScannerEnergyMaxCount; i++)
            {
                var unit = Instantiate(_unitPrefab, _unitsContainer);
                unit.color = _normalUnitColor;
                _progressUnits.Add(unit);
            }
        }

        private void RefreshProgress()
        {
            var energy = _playerData.GalaxyExplorationData.ScannerEnergy;
            SetEnergyAmount(energy);
            // Recharging is offered only when the restore price is above zero.
            _rechargeButton.interactable = _galaxyExplorationService.GetEnergyRestorePrice() > 0;
        }

        private void SetEnergyAmount(int value)
        {
            _currentAmount.text = $"{value}/{_settings.GalaxyExploration.ScannerEnergyMaxCount}";
            _currentAmount.DOKill();
            // The amount label fades over one second to the not-enough color at zero or below, and
            // to white otherwise.
            var color = value <= 0 ? _notEnoughEnergyColor : Color.white;
            _currentAmount.DOColor(color, 1f).SetEase(Ease.InOutSine).Play();
            var cost = _selectedGalactic?.ScanningCost ?? 0;
            // Units up to the larger of cost and energy are drawn, and none at zero energy; for
            // example, max 10, energy 3 and cost 5 give 5.
            var maxShown = value <= 0 ? 0 : Mathf.Max(cost, value);
            
            for (var index = 0; index < _progressUnits.Count; index++)
            {
                var doLoop = false;
                var unit = _progressUnits[index];
                // Earlier blink tweens are killed so each redraw starts from fixed colors.
                unit.DOKill();
                // In the example above, units 5 to 9 show as empty; with energy 8 and cost 3,
                // units 8 and 9 do.
                if (index >= maxShown)
                    unit.color = _emptyUnitColor;
                else if (index < value)
                {
                    unit.color = _normalUnitColor;
                    // Held units blink when the selected scan would spend them: with energy 8 and
                    // cost 3, units 5 to 7 blink; with energy 3 and cost 5, all of units 0 to 2
                    // do.
                    doLoop = index >= value - cost;
                }
                else
                {
                    // Units between energy and cost mark the shortfall and blink; with energy 3
                    // and cost 5, these are units 3 and 4.
                    unit.color = _notEnoughEnergyColor;
                    doLoop = true;
                }

                if (doLoop)
                    unit.DOColor(_emptyUnitColor, _energyCostDuration).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine).Play();
            }

            // The countdown is hidden only when energy equals the maximum.
            _restorationTimeRoot.SetActive(value != _settings.GalaxyExploration.ScannerEnergyMaxCount);
        }
    }
}
