/*
 * Runs the battle selection tab of the shipyard. Entering it refreshes the arena and class views,
 * fades the tab in and reselects the last chosen mode, which is stored in PlayerPrefs each time
 * the carousel changes. Leaving it shows the current slot's ships again.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Zenject;

namespace UI.BattleSelection
{
    public class BattleSelectionUi : MonoBehaviour, IShipyardTab
    {
        private const string ModeKey = "LastMode";
        
        [SerializeField] private BattleSelectionCarousel _carousel = default;
        [SerializeField] private BattleSelectionArenaUi _arenaUi = default;
        [SerializeField] private BattleSelectionClassUi _classUi = default;
        [SerializeField] private CanvasGroup _canvasGroup = default;

        [Inject] private ShipyardUI _shipyardUi = null;

        private BattleSelectionType[] _validModes;

        public ShipyardTabType Type => ShipyardTabType.BattleSelection;
        public BattleSelectionType Mode { get; private set; }

        private void Awake()
        {
            _carousel.ModeChanged += OnModeChanged;
            // Every enum value except None counts as a valid stored mode.
            _validModes = System.Enum.GetValues(typeof(BattleSelectionType))
                .Cast<BattleSelectionType>()
                .Where(x => x != BattleSelectionType.None)
                .ToArray();
        }

        private void OnDestroy()
        {
            _carousel.ModeChanged -= OnModeChanged;
        }

        private void OnModeChanged(BattleSelectionType newMode)
        {
            Mode = newMode;
            // Saved on each change so the next entry can restore it.
            PlayerPrefs.SetInt(ModeKey, (int) newMode);
        } 

        public void ResetSelection()
        {
            _carousel.Select(x => x.Type == BattleSelectionType.Arena, true);
        }

        public void SetActive(bool newActive)
        {
            // Repeating the current state does nothing, so entry and exit logic never run twice in
            // a row.
            if (gameObject.activeSelf == newActive)
            {
                return;
            }

            gameObject.SetActive(newActive);
            
            if (newActive)
            {
                StartCoroutine(OnEnterBattleSelection());
            }
            else
            {
                OnExitBattleSelection();
            }
        }

        private IEnumerator OnEnterBattleSelection()
        {
            _arenaUi.OnEnterSelection();
            _classUi.OnEnterSelection();
            
            // The group stays hidden for one frame before fading in over 0.1 s, and the saved mode
            // is selected only after the fade starts.
            _canvasGroup.alpha = 0;
            yield return new YieldInstructions.WaitFrames(1);

            _canvasGroup.DOFade(1, 0.1f)
                .SetEase(Ease.Linear)
                .Play();

            _carousel.Select(x => x.Type == GetLastMode(), true);
        }
        
        private void OnExitBattleSelection()
        {
            _shipyardUi.CurrentSlot.SetShipsVisibility(true);
        }
        
        private BattleSelectionType GetLastMode()
        {
            var lastMode = (BattleSelectionType) PlayerPrefs.GetInt(ModeKey, (int) BattleSelectionType.None);

            // A missing key reads as None, and None or any unknown stored number falls back to
            // Arena.
            return _validModes.Contains(lastMode) ? lastMode : BattleSelectionType.Arena;
        }
    }
}
