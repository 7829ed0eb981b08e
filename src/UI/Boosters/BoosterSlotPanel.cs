/*
 * Holds at most one selected booster. SetBooster shows its icon and reset button, and reset clears
 * the slot and tells BoosterService to unselect the booster. The slot also empties itself when the
 * service reports that its booster was unselected elsewhere.
 */
using UI.Buttons;
using UI.Icons;
using UnityEngine;
using Data.Boosters;
using Services;
using Zenject;

namespace UI.Boosters
{
    public class BoosterSlotPanel : MonoBehaviour
    {
        [SerializeField] private EnhancedButton _resetSlotButton;
        [SerializeField] private BoosterIcon _boosterIcon;
      
        [Inject] private BoosterService _boosterService;
        
        public bool IsEmpty => _boosterSettings == null;
        
        private BoosterSettings _boosterSettings;

        private void Awake()
        {
            _resetSlotButton.onClick.AddListener(ResetSlot);
            _boosterService.BoosterUnselected += OnBoosterUnselected;
            
            // The slot starts empty; nothing is held yet, so no unselect is sent.
            ResetSlot();
        }

        private void OnDestroy()
        {
            _boosterService.BoosterUnselected -= OnBoosterUnselected;
        }

        public void SetBooster(BoosterSettings boosterSettings)
        {
            _boosterSettings = boosterSettings;
            
            _boosterIcon.SetBoosterSettings(boosterSettings);
            _boosterIcon.gameObject.SetActive(true);
            _resetSlotButton.gameObject.SetActive(true);
        }
        
        private void ResetSlot()
        {
            if (_boosterSettings != null)
            {
                _boosterService.UnselectBooster(_boosterSettings.Id);
            }
            
            _boosterSettings = null;
            
            _boosterIcon.gameObject.SetActive(false);
            _resetSlotButton.gameObject.SetActive(false);
        }

        private void OnBoosterUnselected(BoosterSettings boosterSettings)
        {
            // Matched by Id; events for other boosters, or arriving while the slot is empty, are
            // ignored.
            if (_boosterSettings == null || boosterSettings.Id != _boosterSettings.Id)
            {
                return;
            }
            
            // Cleared first so that ResetSlot does not send UnselectBooster again for a booster
            // the service has already unselected.
            _boosterSettings = null;
            
            ResetSlot();
        }
    }
}
