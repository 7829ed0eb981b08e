/*
 * Fills the rating screen with the player's leaderboard, grouped into league sections. Enabling
 * the object asks the server for the leaderboard. The loaded event, attached in Start, or Setup
 * then starts a coroutine, but only while the object is active in the hierarchy. The coroutine
 * builds rows once per object: it creates a row pool across frames, writes the server entries into
 * it, groups rows into league brackets by rating, reorders them between header and footer objects
 * and scrolls toward the player.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using DailyQuests;
using Leagues;
using Server;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

public class Leaderboard : NonPersistentSingleton<Leaderboard> 
{
    /// <summary>
    /// Rows belonging to one league; each row is placed in only one bracket.
    /// </summary>
    private class Bracket
    {
        public List<LeaderboardItem> items;
        public LeagueSettings league;
    }
    [SerializeField] private GameObject m_playerList;
    [SerializeField] private GameObject m_notAvailable;
    [SerializeField] private LeaderboardItem m_leaderboardItemPrefab;
    [SerializeField] private ScrollRect m_playersScrollRect;
    [SerializeField] private GameObject m_leagueTemplate;
    [SerializeField] private GameObject m_leagueEnd;
    
    [Inject] private PlayerData _player;
    [Inject] private PopupManager _popupManager;
    [Inject] private ServerManager _serverManager;
    [Inject] private Localizer _localizer;
    [Inject] private Settings _settings;
    [Inject] private DailyQuestService _dailyQuestService;
    
    /// <summary>
    /// Set on the first non-empty build; later loads only toggle the list and not-available objects
    /// and leave row contents unchanged.
    /// </summary>
    private bool _isBuilt;
    private readonly List<LeaderboardItem> _leaderboardItems = new List<LeaderboardItem>();

    private void OnEnable()
    {
        _serverManager.LoadLeaderboard();
        BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_RatingOpen);
    }

    private void Start()
    {
        EventManager.Attach<LeaderboardLoadedEvent>(OnLeaderboardLoaded);
    }

    private void OnDestroy()
    {
        EventManager.Detach<LeaderboardLoadedEvent>(OnLeaderboardLoaded);
    }

    private void OnLeaderboardLoaded(LeaderboardLoadedEvent e)
    {
        if (_player.Leaderboard != null)
        {
            PopulateList();
        }
    }

    private void PopulateList()
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(PopulateListCoroutine());
        }
    }
    
    private IEnumerator PopulateListCoroutine()
    {
        _popupManager.ShowLoadPopup();

        if (_player.Leaderboard.Count == 0)
        {
            m_playerList.gameObject.SetActive(false);
            m_notAvailable.gameObject.SetActive(true);
        }
        else
        {
            m_playerList.gameObject.SetActive(true);
            m_notAvailable.gameObject.SetActive(false);

            if (!_isBuilt)
            {
                _isBuilt = true;
                var time = Time.realtimeSinceStartup;
                // Creates 100 placeholder rows and yields a frame whenever more than 0.1 seconds
                // of real time have passed, so building does not stall a single frame.
                while (_leaderboardItems.Count < 100)
                {
                    var item = Instantiate(m_leaderboardItemPrefab);
                    item.transform.SetParent(m_playerList.transform, false);
                    item.transform.SetAsLastSibling();
                    _leaderboardItems.Add(item);
                    item.gameObject.SetActive(true);
                    item.highlight = false;
                    item.playerName = "Nobody";
                    item.rank = 0;
                    item.rating = 0;
                    if (Time.realtimeSinceStartup - time > 0.1f)
                    {
                        time = Time.realtimeSinceStartup;
                        yield return null;
                    }
                }

                var y = 0f;
                // When the nickname is absent from the entries, an extra highlighted row is added
                // with rank shown as ? and the player's own rating, and the scroll target stays at
                // 0.
                if (_player.Leaderboard.All(e => e.name != _player.Nickname))
                {
                    var item = Instantiate(m_leaderboardItemPrefab);
                    item.transform.SetParent(m_playerList.transform, false);
                    item.transform.SetAsLastSibling();
                    _leaderboardItems.Add(item);
                    item.gameObject.SetActive(true);
                    item.highlight = true;
                    item.playerName = _player.Nickname;
                    item.rank = -1;
                    item.rating = _player.Rating;
                    y = 0f;
                    
                }
                var index = 0;
                // Entries fill the rows in server order; rows left over keep the placeholder
                // values Nobody, rank 0, rating 0.
                foreach (var i in _player.Leaderboard)
                {
                    var item = _leaderboardItems[index];
                    item.playerName = i.name;
                    item.rank = i.rank;
                    item.rating = i.rating;
                    index++;
                    if (i.name == _player.Nickname)
                    {
                        item.highlight = true;
                        // Rank becomes a vertical scroll fraction: rank 1 gives 0.99, rank 50
                        // gives 0.5, rank 100 gives 0.
                        y = 1 - i.rank / 100f;
                    }
                }

                var brackets = new List<Bracket>();
                var exclusion = new List<LeaderboardItem>();
                
                var configLeagues = _settings.LeagueConfig.Leagues;
                // Leagues are walked from the last config entry to the first, and each takes the
                // unclaimed rows with rating strictly above its minimum. If the last league's
                // minimum is 1000 and the previous one's is 0, a 1500 row goes to the first and a
                // 700 row to the second, while a row rated exactly 0 lands in neither and is not
                // moved.
                for (var i = configLeagues.Count - 1; i >= 0; i--)
                {
                    var league = configLeagues[i];
                    var bracket = new Bracket
                    {
                        league = league,
                        items = _leaderboardItems.Where(e => e.rating > league.MinRating && !exclusion.Contains(e)).ToList()
                    };
                    exclusion.AddRange(bracket.items);
                    brackets.Add(bracket);
                }

                foreach (var bracket in brackets)
                {
                    var leagueBreak = Instantiate(m_leagueTemplate);
                    leagueBreak.gameObject.SetActive(true);
                    var nextLeague = _settings.LeagueConfig.GetNextLeague(bracket.league);
                    // The header shows the localized name and a range from minimum plus one to the
                    // next league's minimum, or ? if there is none; minimum 1000 with next 2000
                    // reads (1001 - 2000).
                    leagueBreak.transform.Find("Text").GetComponent<Text>().text =
                        _localizer.Convert(bracket.league.NameKey) + " (" + (bracket.league.MinRating + 1) + " - " + (nextLeague != null? ""+nextLeague.MinRating : "?") + ")";
                    leagueBreak.transform.Find("Icon").GetComponent<Image>().sprite = _settings.leagueIcons[_settings.LeagueConfig.Leagues.IndexOf(bracket.league)];
                    leagueBreak.transform.SetParent(m_playerList.transform, false);
                    leagueBreak.transform.SetAsLastSibling();
                    
                    // Moving each row to the end places it right after its header, giving header,
                    // rows, footer for every bracket in turn.
                    foreach (var i in bracket.items)
                    {
                        i.transform.SetAsLastSibling();
                    }

                    leagueBreak = Instantiate(m_leagueEnd);
                    leagueBreak.gameObject.SetActive(true);
                    leagueBreak.transform.SetParent(m_playerList.transform, false);
                    leagueBreak.transform.SetAsLastSibling();
                }
                
                // Layout is forced first so the scroll rect knows the final content size before
                // the position is set.
                Canvas.ForceUpdateCanvases();
                m_playersScrollRect.normalizedPosition = new Vector2(0, y);
            }
        }

        _popupManager.HideLoadPopup();
    }

    public void Setup()
    {
        // Skipped while the daily quest go-to-friend flag is set.
        if (_player.Leaderboard != null && !_dailyQuestService.FlagGoToFriend)
        {
            PopulateList();
        }
    }
}
