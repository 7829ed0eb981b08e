/*
 * Builds the friends leaderboard and the panel that claims rewards for inviting friends. Setup
 * clears the list, then either shows the friends and the player sorted by rating, or shows a
 * Facebook connect prompt when there is no friend list. The claim button's locked state follows
 * FriendsClaimMonitor.ClaimLocked; while locked, a coroutine counts down to the next reward time.
 * Claiming goes through FriendService, and a ClaimRewardsFriends event then shows the gain popup.
 */
using System.Collections;
using System.Linq;
using Data;
using Events;
using Facebook.Unity;
using Friends;
using Monitors;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Zenject;

public class FriendsList : MonoBehaviour {
    [SerializeField] private GameObject _claimLockedState = null;
    [SerializeField] private GameObject _claimUnlockedState = null;
    [SerializeField] private Text _claimLockedTime = null;
    [SerializeField] private Text _claimedAmount = null;
    [SerializeField] private Text _claimFreindsCount = null;
    [SerializeField] private Text _maxClaimFriendsCount = null;
    [SerializeField] private Image _claimFiller = null;
    [SerializeField] private Button _claimButton = null;
    [SerializeField] private FriendsLeaderboardRow _friendRowPrefab = null;
    [SerializeField] private FriendsLeaderboardRow _playerRowPrefab = null;
    [SerializeField] private GameObject m_fbConnect = null;
    [SerializeField] private RectTransform _friendsContainer = null;
    
    
    [Inject] private PlayerData _playerData;
    [Inject] private Settings _settings;
    [Inject] private FriendService _friendService;
    [Inject] private PopupManager _popupManager;
    [Inject] private ServerManager _serverManager;
    
    
    private IEnumerator _claimCoroutine;

    private void Start()
    {
        // Attached in Start and detached in OnDestroy, so the events reach this panel only while
        // it exists.
        EventManager.Attach<FriendsClaimAvailableEvent>(OnFriendsClaimAvailable);
        EventManager.Attach<ClaimRewardsFriends>(OnRewardCollected);
        _claimButton.onClick.AddListener(ClaimAll);
    }

    private void OnDestroy()
    {
        EventManager.Detach<FriendsClaimAvailableEvent>(OnFriendsClaimAvailable);
        EventManager.Detach<ClaimRewardsFriends>(OnRewardCollected);
    }

    private void OnFriendsClaimAvailable(FriendsClaimAvailableEvent friendsClaimAvailableEvent)
    {
        SetClaimLocked(FriendsClaimMonitor.ClaimLocked);
    }
    
    private void SetClaimLocked(bool locked)
    {
        _claimLockedState.SetActive(locked);
        _claimUnlockedState.SetActive(!locked);
        _claimButton.interactable = !locked;
        if (!locked)
        {
            return;
        }

        // Unity cannot start a coroutine on an inactive object, so while the object is inactive no
        // countdown runs; the lock state is still shown.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        // Stops the countdown already running, so only one coroutine writes to the timer label.
        if (_claimCoroutine != null)
        {
            StopCoroutine(_claimCoroutine);    
        }
        
        _claimCoroutine = ClaimDelayCoroutine();
        StartCoroutine(_claimCoroutine);
    }

    private IEnumerator ClaimDelayCoroutine()
    {
        var endTime = _playerData.TimeOfNextRewardForFriends;
        // This only updates the label once each real-time second; it does not unlock the claim.
        // Unlocking happens when SetClaimLocked is called again, for example from
        // FriendsClaimAvailableEvent.
        while (endTime > _playerData.ServerTime)
        {
            _claimLockedTime.text = StringUtil.TimeToString(endTime - _playerData.ServerTime);
            yield return new WaitForSecondsRealtime(1.0f);
        }
    }

    public void Setup()
    {
        foreach (Transform child in _friendsContainer)
        {
            Destroy(child.gameObject);
        }
        
        if(_friendService.Friends != null)
        {
            // Works on a copy, so putting the player into the list and sorting it do not change
            // FriendService's own list.
            var outputList = _friendService.Friends.Clone().ToList();
            outputList.Insert(0,new FriendData(_playerData.Nickname,_playerData.Rating));
            // Sorted from highest rating down; the player's position comes from rating, not from
            // being inserted first.
            outputList.Sort(RatingSort);
            foreach (var cur in outputList)
            {
                CreateLeaderboardRow(cur);
            }
        }
        else
        {
            var fbConnect = Instantiate(m_fbConnect, _friendsContainer, false);
            if (!FB.IsLoggedIn)
            {
                fbConnect.gameObject.SetActive(true);
            }
        }

        UpdateClaimPanel();
        SetClaimLocked(FriendsClaimMonitor.ClaimLocked);
    }

    private void CreateLeaderboardRow(FriendData friend)
    {
        // The player row is chosen by matching nickname, so a friend whose nickname is the same as
        // the player's would also get the player row.
        var prefab = friend.Nickname.Equals(_playerData.Nickname) ? _playerRowPrefab : _friendRowPrefab;
        var row = Instantiate(prefab, _friendsContainer, false);
        row.Setup(friend);
    }

    private void UpdateClaimPanel()
    {
        _claimedAmount.text = _friendService.HardReward.ToString();
        _claimFreindsCount.text = _friendService.RewardingFriends.ToString();
        _maxClaimFriendsCount.text = _friendService.MaxRewardingFriends.ToString();
        // Float division gives the fill fraction. For example, 3 of 10 friends gives 0.3.
        _claimFiller.fillAmount = (float) _friendService.RewardingFriends / _friendService.MaxRewardingFriends;
    }

    private void ClaimAll()
    {
        if (FriendsClaimMonitor.ClaimLocked)
        {
            return;
        }
        _friendService.CollectRewards();
        // Turned off right away so the reward can't be claimed twice before the lock state
        // updates.
        _claimButton.interactable = false;
    }

    private int RatingSort(FriendData x, FriendData y)
    {
        if (x.Rating > y.Rating)
        {
            return -1;
        }

        return 1;
    }

    public void ConnectToFB()
    {
        // Acts as a toggle: when logged in, it logs out of both Facebook and the server session.
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
            _serverManager.SocialLogout();
            return;
        }
        else
        {
            // The listener is attached just before the login and removed in OnFBLogin, so it
            // handles only one login result.
            EventManager.Attach<SocialLoginEvent>(OnFBLogin);
            _serverManager.FacebookLogin();
        }
    }

    private void OnFBLogin(SocialLoginEvent e)
    {
        EventManager.Detach<SocialLoginEvent>(OnFBLogin);
        if (e.Success)
        {
            // Rebuilds the list only on success, so it shows the friends that are now available.
            Setup();
        }
    }

    private void OnRewardCollected(ClaimRewardsFriends evt)
    {
        _popupManager.ShowHardGainPopup(evt.HardReward);
    }
    
}
