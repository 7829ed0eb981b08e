/*
 * Shows the remaining repair time and the instant-repair cost of the current ship, updating on
 * each TimerUpdater tick while a repair runs. A timer starts when server timers load or when a
 * shipyard slot is activated in the yard tab. It stops when the time runs out or there is no
 * current ship, and it is also stopped and hidden when the component is disabled. The button calls
 * the shipyard to repair the current ship at once.
 */
namespace UI
{
    using Events;
    using Utils;
    using Data;

    using System;

    using UnityEngine;
    using UnityEngine.UI;

    using Zenject;


    public class RepairTimer : MonoBehaviour
    {
        [SerializeField] Text _timeText;
        [SerializeField] Text _costText;
        [SerializeField] GameObject _container;
        [SerializeField] Button _instantRepairButton;

        [Inject] TimerUpdater _timerUpdater;
        [Inject] ShipyardUI _shipyardUi;
        [Inject] Shipyard _shipyard;


        void Awake()
        {
            _instantRepairButton.onClick.AddListener(OnRepairClick);
        }

        
        void OnEnable()
        {
            EventManager.Attach<TimersLoadedEvent>(OnTimersLoaded);
            EventManager.Attach<ShipyardSlotActivated>(OnSlotActivated);
        }

    
        /// <summary>
        /// Unsubscribes from ticks before detaching the events and hides the panel, so a disabled
        /// timer never keeps updating.
        /// </summary>
        void OnDisable()
        {
            Unsubscribe();
            EventManager.Detach<TimersLoadedEvent>(OnTimersLoaded);
            EventManager.Detach<ShipyardSlotActivated>(OnSlotActivated);
            _container.SetActive(false);
        }

        
        void OnSlotActivated(ShipyardSlotActivated e)
        {
            if (_shipyardUi.CurrentTab == ShipyardTabType.Yard)
            {
                SetTimer(_shipyard.GetTimeToRepairCurrent());
            }
        }

        
        /// <summary>
        /// Reads the loaded timer at the current slot index, so e.Timers must contain an entry for
        /// that index.
        /// </summary>
        void OnTimersLoaded(TimersLoadedEvent e)
        {
            var slotIndex = _shipyardUi.CurrentSlotIndex;
            if (_shipyardUi.GetCurrentShip() != null) SetTimer(e.Timers[slotIndex]);
        }

        
        void OnTick()
        {
            var timeLeft = _shipyard.GetTimeToRepairCurrent();
            var ship = _shipyardUi.GetCurrentShip();
            if (timeLeft > 0 && ship != null)
            {
                _timeText.text = StringUtil.TimeToString(timeLeft);

                var blueprint = ship.Blueprint;
                // The cost scales with the share of the full repair time that is left, where
                // repairTime is multiplied by 60. With repairTime 10 the full time is 600, so at
                // 600 left the factor is 1 and the whole repairCost is shown; the cost is rounded
                // up.
                var standardRepairTime = (blueprint.repairTime * 60);
                var factor = timeLeft / standardRepairTime;

                _costText.text = StringUtil.DotFormat(Mathf.CeilToInt(blueprint.repairCost * factor));
                
            }
            else
            {
                StopTimer();
            }
        }

        
        /// <summary>
        /// Zero or negative time goes straight to StopTimer. Otherwise the panel is shown, OnTick
        /// is subscribed and run once, so the text appears before the first tick.
        /// </summary>
        void SetTimer(float timeLeft)
        {
            if (timeLeft <= 0)
            {
                StopTimer();
                return;
            }
            
            _container.SetActive(true);
            _timerUpdater.Subscribe(OnTick);
            OnTick();
        }

        
        /// <summary>
        /// Hides the panel, sets the cost text to 0 and stops the ticks.
        /// </summary>
        void StopTimer()
        {
            _container.SetActive(false);
            _costText.text = "0";
            Unsubscribe();
        }

        
        void Unsubscribe()
        {
            _timerUpdater.Unsubscribe(OnTick);
        }

        void OnRepairClick()
        {
            _shipyard.RepairCurrentShip();
        }
    }

}
