/*
 * Runs a ship preview. StartShipFlow resets the panel, starts a demonstrative flight for a
 * blueprint and shows the blueprint's class, name and special description. A mouse button release
 * skips the flight animation. When the flight ends, the close button, the scheme progress bar and
 * the modifications toggle appear, along with an owned label when the scheme is free or
 * researched. The modifications button toggles preview mods on the shown ship and swaps its label
 * text, and closing only raises PreviewClosed for the owner to handle.
 */
using System;
using UI.Panels;
using UI.Rewards;
using Utils.Localization;
using Zenject;
using IInput = IO.IInput;
using SchemeProgressBar = UI.Panels.SchemeProgressBar;

namespace UI.ShipInfo
{
    using UnityEngine;
    using UnityEngine.UI;
    using Buttons;

    public class FlightOfShipWithSchemesPanel : MonoBehaviour
    {
        [SerializeField]
        private string _showModifications = "%SHOW_MODIFICATIONS%";

        [SerializeField]
        private string _hideModifications = "%HIDE_MODIFICATIONS%";

        /// <summary>
        /// Initialized to an empty delegate, so raising it needs no null check.
        /// </summary>
        public event Action PreviewClosed = () => { };

        [SerializeField]
        private Text _shipDescription;
        
        [SerializeField]
        private Text _modificationDescription;
        
        [SerializeField]
        private DemonstrativeFlightPanel _shipPreview;

        [SerializeField]
        private EnhancedButton _shipPreviewCloseButton;

        [SerializeField]
        private Text _shipPreviewAlreadyOwnedLabel;

        [SerializeField]
        private SchemeProgressBar _schemeProgressBarPrefab;
        
        [SerializeField]
        private Transform _progressBarRoot;
       
        [SerializeField]
        private GameObject _pressToSkipLabel;

        [SerializeField]
        private Button _showModificationsButton;

        [SerializeField]
        private Text _modificationsText;

        [Inject]
        private readonly SchemeService _schemeService;

        [Inject]
        private readonly IInstantiator _instantiator;

        [Inject]
        private readonly ShipService _shipService;

        [Inject]
        private readonly Localizer _localizer;

        [Inject]
        private readonly IInput _input;

        private SchemeProgressBar _schemeProgressBar;
        /// <summary>
        /// Starts true, so before the first StartShipFlow, Update treats the animation as already
        /// skipped.
        /// </summary>
        private bool _skipDisabled = true;
        private bool _modificationsEnabled;

        private void Awake()
        {
            _shipPreview.DemonstrativeFlightEnded += OnDemonstrativeFlightEnded;
            _shipPreviewCloseButton.onClick.AddListener(CloseShipPreview);
            _showModificationsButton.onClick.AddListener(ToggleModifications);
            // The bar is created through IInstantiator so Zenject injects its dependencies. It
            // stays hidden until a flight ends.
            _schemeProgressBar = _instantiator.Instantiate<SchemeProgressBar>(_schemeProgressBarPrefab, _progressBarRoot);
        }

        private void ToggleModifications()
        {
            // The flag, the ship's preview mods and the label change together; the label shows the
            // hide text while mods are on.
            _modificationsEnabled = !_modificationsEnabled;
            _shipPreview.Ship.SetPreviewMods(_modificationsEnabled, 
                _modificationsEnabled ? -1 : 0);
            _modificationsText.text = _localizer.Convert(_modificationsEnabled ? 
                _hideModifications : _showModifications);
        }

        private void Update()
        {
            // SkipAnimation runs on a left mouse button release, and also on every frame while
            // _skipDisabled is true. StartShipFlow clears that flag, so the flight runs until a
            // release.
            if (_input.GetMouseButtonUp(0) || _skipDisabled)
            {
                SkipAnimation();
            }
        }

        private void OnDestroy()
        {
            // Removes the flight-ended handler and the close listener added in Awake.
            _shipPreview.DemonstrativeFlightEnded -= OnDemonstrativeFlightEnded;
            _shipPreviewCloseButton.onClick.RemoveListener(CloseShipPreview);
        }

        public void StartShipFlow(string blueprintId)
        {
            // Resets what a previous preview may have left visible: mods are turned off, the
            // toggle, close button, owned label and progress bar are hidden, and the skip hint is
            // shown.
            _modificationsEnabled = false;
            _showModificationsButton.gameObject.SetActive(false);
            _modificationsText.text = _localizer.Convert(_showModifications);
            _pressToSkipLabel.SetActive(true);
            _skipDisabled = false;
            _shipPreviewAlreadyOwnedLabel.enabled = false;
            _shipPreviewCloseButton.gameObject.SetActive(false);
            // The preview returned by the flight panel supplies the blueprint used for the texts
            // below.
            var preview = _shipPreview.StartShipFlow(blueprintId);

            var blueprint = preview.Blueprint;
            _schemeProgressBar.gameObject.SetActive(false);
            _shipDescription.text = blueprint.GetLocalizedClassName() + " - " + blueprint.GetLocalizedBaseName();
            _modificationDescription.text = blueprint.GetLocalizedSpecialDescription();
        }

        /// <summary>
        /// Shows the modifications toggle but not the close button or progress bar; those appear
        /// only in OnDemonstrativeFlightEnded.
        /// </summary>
        public void SkipAnimation()
        {
            _pressToSkipLabel.SetActive(false);
            _showModificationsButton.gameObject.SetActive(true);
            _shipPreview.StopAnimation();
            _skipDisabled = true;
        }

        private void CloseShipPreview()
        {
            PreviewClosed();
        }

        private void OnDemonstrativeFlightEnded(Ship ship)
        {
            var free = _schemeService.IsFreeOrResearched(ship);
            
            // The owned label is shown only when the scheme service reports the ship as free or
            // researched.
            _shipPreviewAlreadyOwnedLabel.enabled = free;
            _shipPreviewCloseButton.gameObject.SetActive(true);
            _schemeProgressBar.gameObject.SetActive(true);
            _schemeProgressBar.SetModel(ship);
            _pressToSkipLabel.SetActive(false);
            _showModificationsButton.gameObject.SetActive(true);
        }
    }
}
