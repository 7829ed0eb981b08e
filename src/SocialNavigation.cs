/*
 * Switches the social screen between its leaderboard and friends tabs. Each switch hides both
 * panels and resets both button sprites before showing one tab and calling its Setup. Enabling the
 * screen always opens the leaderboard. The friends button is hidden while FriendsClaimMonitor
 * reports claims locked by level, checked on enable and on each level change.
 */
using UI.Popup;
using Monitors;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class SocialNavigation : NonPersistentSingleton<SocialNavigation>
{
    [SerializeField] private Leaderboard m_leaderboard = null;
    [SerializeField] private FriendsList m_friends = null;
    [SerializeField] private Image m_friendsButton;
    [SerializeField] private Image m_leaderboardButton;
    [SerializeField] private Sprite m_activeButtonSprite;
    [SerializeField] private Sprite m_inactiveButtonSprite;
    
    [Inject] private readonly Data.PlayerData _playerData;
    [Inject] private readonly PopupManager _popupManager;
    
    protected override void Awake()
    {
        base.Awake();
        // Subscribed here and removed in OnDestroy so a destroyed screen stops receiving level
        // changes.
        _playerData.PlayerLevelChanged += PlayerLevelChanged;
    }

    private void PlayerLevelChanged()
    {
        m_friendsButton.gameObject.SetActive(!FriendsClaimMonitor.ClaimLockedByLevel);
    }

    void OnEnable()
    {
        m_friendsButton.gameObject.SetActive(!FriendsClaimMonitor.ClaimLockedByLevel);
        GoToLeaderboard();
    }
    
    void OnDestroy()
    {
        _playerData.PlayerLevelChanged -= PlayerLevelChanged;
    }

    public void OpenSocialGroup()
    {
        _popupManager.ShowVkGroupSelectPopup();
    }
    
    private void OnApplicationPause(bool pauseStatus)
    {
        // Hides the loading popup when the app goes into the background.
        if (pauseStatus)
        {
            _popupManager.HideLoadPopup();
        }
    }
    
    public void GoToLeaderboard()
    {
        DisableAll();
        m_leaderboardButton.sprite = m_activeButtonSprite;
        m_leaderboard.gameObject.SetActive(true);
        m_leaderboard.Setup();
    }

    public void GoToFriends()
    {
        DisableAll();
        m_friendsButton.sprite = m_activeButtonSprite;
        m_friends.gameObject.SetActive(true);
        m_friends.Setup();
    }
    
    private void DisableAll()
    {
        m_friendsButton.sprite = m_inactiveButtonSprite;
        m_leaderboardButton.sprite = m_inactiveButtonSprite;
        m_friends.gameObject.SetActive(false);
        m_leaderboard.gameObject.SetActive(false);
    }

    private void Update()
    {
        // Any tutorial highlight is stopped on every frame the friends panel is not active.
        if (!m_friends.isActiveAndEnabled)
        {
            FTFHighlighter.Instance.StopHighlight();
        }
    }
}
