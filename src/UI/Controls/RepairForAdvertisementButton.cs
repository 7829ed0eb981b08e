/*
 * Offers a free ship repair in exchange for a rewarded video, limited to a set number of repairs
 * per cooldown window. The repair count and cooldown end are stored in PlayerPrefs, so they
 * persist across sessions and every instance shares them. Update redraws, each frame, either the
 * remaining cooldown time or the remaining repair count. The root object is shown only from the
 * configured player level.
 */
using System;
using Data;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class RepairForAdvertisementButton : MonoBehaviour
    {
        [SerializeField] 
        private GameObject _rootObject;
        
        [SerializeField] 
        private Text _counterText;
        
        [Inject] 
        private Settings _settings;
        
        [Inject] 
        private PlayerData _playerData;
        
        [Inject]
        private Shipyard _shipyard;
        
        [Inject] 
        private AdvertisingManager _advertisingManager;

        private Button _button;

        private static int RepairCount
        {
            get => PlayerPrefs.GetInt("RepairsForAd");
            set => PlayerPrefs.SetInt("RepairsForAd", value);
        }

        /// <summary>
        /// Stored as a string because PlayerPrefs has no 64-bit integer setter; a missing key reads
        /// as 0, which means no cooldown.
        /// </summary>
        private static long AdCooldownEnd
        {
            get => Convert.ToInt64(PlayerPrefs.GetString("RepairForAdCooldownEnd", "0"));
            set => PlayerPrefs.SetString("RepairForAdCooldownEnd", value.ToString());
        }

        public static void ResetCounters()
        {
            RepairCount = 0;
            AdCooldownEnd = 0;
        }
        
        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(OnClick);
            _playerData.PlayerLevelChanged += OnPlayerLevelChanged;
            
            Refresh();
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void OnDestroy()
        {
            _playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
        }

        private void Update()
        {
            // ServerTime and AdCooldownEnd share one unit, since the end is ServerTime plus
            // RepairForAdCooldown. While the end is still ahead, the button stays disabled every
            // frame.
            if (_playerData.ServerTime < AdCooldownEnd)
            {
                _counterText.text = StringUtil.TimeToString(AdCooldownEnd - _playerData.ServerTime);
                _button.interactable = false;
            }
            else
            {
                var repairsLimit = _settings.RepairForAdLimit;
                // For example, a limit of 3 with one repair used shows 2/3.
                _counterText.text = $"{repairsLimit - RepairCount}/{repairsLimit}";
                _button.interactable = true;
            }
        }

        private void Refresh()
        {
            _rootObject.SetActive(_playerData.PlayerLevel >= _settings.RepairForAdLevel);
        }
        
        private void OnPlayerLevelChanged()
        {
            Refresh();
        }

        private void OnClick()
        {
            _advertisingManager.ShowRewardedVideo(AfterShowActionCallback);
        }

        private void AfterShowActionCallback(bool result)
        {
            if (!result) return;
            
            _shipyard.RepairShipWithoutPrice(false);
            
            Ship currentShip = ShipyardUI.Instance.GetCurrentShip();
            TrackerManager.Instance.PrepareEvent(TrackEventName.TE_RepairVideo);
            TrackerManager.Instance.AddEventAttribute("Ship", currentShip.BlueprintId); 
            TrackerManager.Instance.FlushPreparedEvent(); 
            
            RepairCount++;

            // On reaching the limit the count resets and the cooldown starts. For example, with a
            // limit of 3 and a cooldown of 600, the third watched video sets the end to ServerTime
            // + 600, and the counter shows a timer until then.
            if (RepairCount >= _settings.RepairForAdLimit)
            {
                RepairCount = 0;
                AdCooldownEnd = _playerData.ServerTime + _settings.RepairForAdCooldown;
                _button.interactable = false;
            }
        }
    }
}
