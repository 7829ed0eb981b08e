/*
 * Shows the end-of-battle result popup. SetStats fills it from one BattleStats value: victory or
 * defeat art, music and button text, mission or league plates, and an interstitial ad on some
 * wins. StartAnimation then runs AnimateRewards, which counts up experience, soft currency and
 * rating, moves the league bar, and queues league-up and level-up popups. When the popup queue
 * finishes, a static flag unlocks the OK button and the escape key. OkButtonPressed closes the
 * doors and leaves the battle unless the first-time flow handles the ending itself.
 */
using System;
using System.Collections;
using BestHTTP.JSON;
using Campaign;
using Data;
using DG.Tweening;
using JetBrains.Annotations;
using Leagues;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Utils.Localization;
using Utils.ReplayRecord;
using Zenject;
using Image = UnityEngine.UI.Image;
using Text = UnityEngine.UI.Text;

public class BattleResultPopup : NonPersistentSingleton<BattleResultPopup>, IPopup, IEscapeHandler
{
    [SerializeField] private Color _defeatBlinkColor = new Color(160f / 255, 160f / 255, 160f / 255);
    [SerializeField] private Color m_defeatBgRayColor;

    [SerializeField] private Color m_defeatFgRayColor;
    [SerializeField] private Color m_victoryBgRayColor;
    [SerializeField] private Color m_victoryFgRayColor;

    [SerializeField] private Color _ratingIncreaseColor;
    [SerializeField] private Color _ratingDecreaseColor;

    [SerializeField] private Sprite m_victoryTopSprite = null;
    [SerializeField] private Sprite m_defeatTopSprite = null;
    [SerializeField] private Image m_topImage = null;
    [SerializeField] private Image m_bgRays = null;
    [SerializeField] private Image m_fgRays = null;
    [SerializeField] private Image m_leagueProgressFill = null;
    [SerializeField] private Image m_shareVideonIcon = null;
    [SerializeField] private Text m_opponentText = null;
    [SerializeField] private Text m_killingBlowText = null;
    [SerializeField] private Text m_softAmount = null;
    [SerializeField] private Text m_okButtonText = null;
    [SerializeField] private Text m_playerRatingText = null;
    [SerializeField] private Text m_tipText = null;
    [SerializeField] private Text m_leagueProgressPercentageText = null;
    [SerializeField] private Text _nextLeagueRatingAmount;
    [SerializeField] private Image _nextLeagueImage;
    [SerializeField] private GameObject _leagueProgress = null;
    [SerializeField] private GameObject m_tipPlate = null;
    [SerializeField] private GameObject _rewardsPanel = null;
    [SerializeField] private GameObject _missionOpponentPlate = null;
    [SerializeField] private Text _missionOpponentShip = null;
    [SerializeField] private Text _missionRecommendedLevel = null;
    [SerializeField] private Button _restartButton;
    [SerializeField] private ExperienceCounter m_experienceCounter = null;

    [Inject] private readonly IRandom _random;
    [Inject] private readonly Settings _settings;
    [Inject] private readonly Localizer _localizer;
    [Inject] private readonly PlayerData _playerData;
    [Inject] private readonly PopupManager _popupManager;
    [Inject] private readonly BattleManager _battleManager;
    [Inject] private readonly LeagueService _leagueService;
    [Inject] private readonly FirstTimeFlow _firstTimeFlow;
    [Inject] private readonly CampaignService _campaignService;
    [Inject] private readonly BlueprintDatabase _blueprintDatabase;
    [Inject] private readonly AdvertisingManager _advertisingManager;

    /// <summary>
    /// Static, so every instance shares it. Awake clears it and EnableOkButton sets it once the
    /// popup queue is done; escape does nothing until then.
    /// </summary>
    public static bool isReadyToEscapeWindow;

    private BattleStats _battleStats;

    /// <summary>
    /// PlayerPrefs key that keeps the count of qualifying wins since the last interstitial between
    /// sessions.
    /// </summary>
    private const string KeySavedValue = "ThreeWins";

    private static int CurrentTicks
    {
        get { return PlayerPrefs.GetInt(KeySavedValue); }
        set { PlayerPrefs.SetInt(KeySavedValue, value); }
    }

    public bool LeaguePlateIsNeedToShow { get; private set; }

    /// <summary>
    /// Built in SetStats and sent through EventManager at the end of AnimateRewards, and sent again
    /// on OK while a replay is recording.
    /// </summary>
    private ReplayRecordController.OnRecordFinishEvent _replayFinishedEvent;

    private static void Log(string message)
    {
        DebugWrapper.Log(message);
    }

    protected override void Awake()
    {
        base.Awake();
        isReadyToEscapeWindow = false;
    }

    /// <summary>
    /// Needs SetStats to have run first. On victory the loop never starts. On defeat it runs for as
    /// long as the coroutine lives: it waits a random pause, then flashes the top image grey and
    /// back a random number of times, each for a random number of frames.
    /// </summary>
    private IEnumerator Start()
    {
        while (!_battleStats.Victory)
        {
            yield return new WaitForSeconds(_random.Range(2, 8));
            for (int flickerCount = _random.Range(1, 4), i = 0; i < flickerCount; i++)
            {
                m_topImage.color = _defeatBlinkColor;
                yield return new YieldInstructions.WaitFrames(_random.Range(2, 6));
                m_topImage.color = Color.white;
                yield return new YieldInstructions.WaitFrames(_random.Range(2, 12));
            }
        }
    }

    public void OnEscapePressed()
    {
        if (isReadyToEscapeWindow)
        {
            OkButtonPressed();
        }
    }

    /// <summary>
    /// Every view element is set from the stats here. The Play call at the end starts the open
    /// animation, and that animation differs for missions.
    /// </summary>
    public void SetStats(BattleStats battleStats)
    {
        _battleStats = battleStats;

        _rewardsPanel.SetActive(!_battleStats.IsMission);
        _missionOpponentPlate.SetActive(_battleStats.IsMission);
        _restartButton.gameObject.SetActive(false);

        if (_battleStats.IsMission)
        {
            var mission = _campaignService.GetCurrentMissionSettings();
            var opData = _campaignService.GetOpponentData(mission);
            var blueprint = _blueprintDatabase.GetMainBlueprint(opData.Ship);
            _missionOpponentShip.text = _localizer.Convert("%CAMPAIGN_ENEMY_SHIP%", blueprint.GetLocalizedFullName(" "));
            _missionRecommendedLevel.text = _localizer.Convert("%CAMPAIGN_RECOMMENDED_LEVEL%", mission.RecommendedLevel);
        }
        // The league plate is hidden for missions and until the first-time flow completes. Later
        // steps test _leagueProgress.activeSelf rather than this property.
        LeaguePlateIsNeedToShow = !_battleStats.IsMission && _firstTimeFlow.IsCompleted();
        _leagueProgress.SetActive(LeaguePlateIsNeedToShow);

        _replayFinishedEvent = new ReplayRecordController.OnRecordFinishEvent()
        {
            battleResult = _battleStats.Victory ? "Win" : "Lose",
            opName = _battleStats.OpponentName,
            pl = _battleStats.OldPlayerLevel,
            pr = _battleStats.OldPlayerRating,
            er = _battleStats.EnemyRating
        };

        m_opponentText.text = _battleStats.OpponentName;

        BehaviourSingleton<Audio.AudioManager>.Instance.StopMusic();
        var musicType = _battleStats.Victory ? Audio.Music.Victory : Audio.Music.Defeat;
        BehaviourSingleton<Audio.AudioManager>.Instance.PlayMusic(musicType, false, false);

        if (_battleStats.Victory)
        {
            m_topImage.sprite = m_victoryTopSprite;
            m_bgRays.color = m_victoryBgRayColor;
            m_fgRays.color = m_victoryFgRayColor;

            var victoryTexts = _settings.victoryTexts;
            m_okButtonText.text = _localizer.Convert(victoryTexts[UnityEngine.Random.Range(0, victoryTexts.Length)]);

            // Interstitial pacing. With InterstitialsWinCount 3, the first two wins leave the
            // counter at 1 and 2, and the third finds 2 >= 2, shows the ad and resets it to 0.
            // When the manager wants no ad, the counter keeps climbing, so the next win on which
            // an ad is wanted shows one at once.
            if (_playerData.PlayerLevel >= _settings.InterstitialsMinHeroLevel)
            {
                Log("BattleResultADS_ NeedShowInterstitial = " +
                    $"{_advertisingManager.NeedShowInterstitial} " +
                    $"currentTicks = {CurrentTicks}");
                if (_advertisingManager.NeedShowInterstitial && CurrentTicks >= _settings.InterstitialsWinCount-1)
                {
                    CurrentTicks = 0;
                    _advertisingManager.ShowInterstitial(EndShowInterstitial);
                    Log("ADS_NeedShowInterstitial_OK");
                }
                else
                {
                    CurrentTicks++;
                }
            }
        }
        else
        {
            m_topImage.sprite = m_defeatTopSprite;
            m_bgRays.color = m_defeatBgRayColor;
            m_fgRays.color = m_defeatFgRayColor;

            var defeatTexts = _settings.defeatTexts;
            m_okButtonText.text = _localizer.Convert(defeatTexts[UnityEngine.Random.Range(0, defeatTexts.Length)]);
        }

        m_killingBlowText.text = _battleStats.KillBlow;

        bool showTip = !string.IsNullOrEmpty(_battleStats.Tip);
        m_tipPlate.gameObject.SetActive(showTip);
        if (showTip)
        {
            m_tipText.text = _battleStats.Tip;
        }

        m_shareVideonIcon.gameObject.SetActive(false);

        m_experienceCounter.SetStats(_battleStats.ExperienceGained, _battleStats.OldPlayerExperience, _battleStats.OldPlayerLevel);

        // Reset to zero because AnimateRewards parses this text as the start value of the soft
        // currency tween.
        m_softAmount.text = "0";
        if (_leagueProgress.activeSelf)
        {
            int oldRating = _battleStats.OldPlayerRating;
            m_playerRatingText.text = oldRating.ToString();
            var currentLeague = _leagueService.GetLeagueForRating(oldRating);
            var nextLeague = _leagueService.GetNextLeague(currentLeague);
            bool isLastLeague = _leagueService.IsLastLeague(currentLeague);
            // The single | evaluates both sides. The block runs when there is a next league or
            // this is the last league, in which case the current league stands in as the target.
            if (nextLeague != null | isLastLeague)
            {
                if (isLastLeague)
                {
                    nextLeague = currentLeague;
                }

                // Fraction of the way from the current league's minimum to the next one's. With
                // minimum 1000, next minimum 1500 and rating 1200, the fill is 200 / 500 = 0.4.
                float oldProgress = (oldRating - currentLeague.MinRating) / (float)(nextLeague.MinRating - currentLeague.MinRating);

                m_leagueProgressPercentageText.text = oldRating.ToString();
                m_leagueProgressFill.fillAmount = oldProgress;
                if (isLastLeague)
                {
                    _nextLeagueRatingAmount.transform.parent.gameObject.SetActive(false);
                }
                else
                {
                    _nextLeagueRatingAmount.text = nextLeague.MinRating.ToString();
                }

                // leagueLogos is indexed with the position of nextLeague in LeagueConfig.Leagues,
                // so the code treats the two lists as parallel.
                int nextLeagueIndex = _settings.LeagueConfig.Leagues.IndexOf(nextLeague);
                _nextLeagueImage.sprite = Resources.Load<Sprite>("LeagueLogos/" + _settings.leagueLogos[nextLeagueIndex]);
            }
        }

        var anim = GetComponent<Animator>();
        anim.Play(_battleStats.IsMission ? "MissionVictoryOpen" : "VictoryOpen");
    }

    private void EndShowInterstitial(bool result)
    {
        Log(result ? "ADS_ShowInterstitial_END_+" : "ADS_ShowInterstitial_END_-");
    }

    /// <summary>
    /// Marked as used without a visible code reference. It starts the reward sequence once SetStats
    /// has filled the popup.
    /// </summary>
    [UsedImplicitly]
    public void StartAnimation()
    {
        StartCoroutine(AnimateRewards());
    }

    private void SetSoftAmount(int value)
    {
        m_softAmount.text = TextNumberDotDivider.Convert(value.ToString());
    }

    /// <summary>
    /// The 0.3 s pauses stagger the counters so they start one after another. The experience
    /// animation keeps running alongside and is awaited only before level-up popups are queued.
    /// </summary>
    private IEnumerator AnimateRewards()
    {
        Coroutine expCoroutine = null;
        if (_battleStats.ExperienceGained > 0)
        {
            expCoroutine = m_experienceCounter.Animate();
            yield return new WaitForSeconds(0.3f);
        }

        if (_battleStats.SoftGained > 0)
        {
            m_softAmount.FlashText();

            // Tweens from the number shown, which SetStats set to "0", up to SoftGained over half
            // a second. The tween target lets OnDisable kill it.
            DOVirtual.Float(Convert.ToInt32(m_softAmount.text), _battleStats.SoftGained,
                0.5f, value =>
                {
                    SetSoftAmount((int)value);
                }).SetTarget(m_softAmount).Play();

            yield return new WaitForSeconds(0.3f);
        }

        // League changes are judged by index. A rise from index 1 to 2 unlocks the new league's
        // achievement, while a rise inside one league only logs.
        var oldLeagueIndex = _leagueService.GetLeagueIndexForRating(_battleStats.OldPlayerRating);
        if (_battleStats.NewPlayerRating > _battleStats.OldPlayerRating)
        {
            var newLeagueIndex = _leagueService.GetLeagueIndexForRating(_battleStats.NewPlayerRating);
            if (newLeagueIndex > oldLeagueIndex)
            {
                var newLeague = _settings.LeagueConfig.Leagues[newLeagueIndex] ;
                BehaviourSingleton<Achievements>.Instance.UnlockLeagueAchi(newLeague.AchievementId);

                // The league-up popup is queued only when the new rating is at least the maximum
                // rating Achievements reports. Otherwise only the achievement unlock happens.
                if (_battleStats.NewPlayerRating >= BehaviourSingleton<Achievements>.Instance.GetMaxRating())
                {
                    _popupManager.AddToQueue<LeagueUp>(() =>
                        _popupManager.ShowLeagueUpPopup(newLeague));
                }
            }
            else
            {
                Log($"new index {newLeagueIndex} old: {oldLeagueIndex}");
            }
        }
        else
        {
            Log($"new rating: {_battleStats.NewPlayerRating} old: {_battleStats.OldPlayerRating}");
        }


        if (_leagueProgress.activeSelf)
        {
            // The bar stays anchored to the old league. With minimum 1000, next minimum 1500 and
            // new rating 1550, newProgress is 1.1, and Image clamps the fill to full.
            var currentLeague = _settings.LeagueConfig.Leagues[oldLeagueIndex];
            var nextLeague = _leagueService.GetNextLeague(currentLeague);
            bool isLastLeague = _leagueService.IsLastLeague(currentLeague);
            if (nextLeague != null | isLastLeague)
            {
                if (isLastLeague)
                {
                    nextLeague = currentLeague;
                }

                float newProgress = (_battleStats.NewPlayerRating - currentLeague.MinRating) /
                                (float)(nextLeague.MinRating - currentLeague.MinRating);

                if (_battleStats.NewPlayerRating != _battleStats.OldPlayerRating)
                {
                    var targetColor = _battleStats.NewPlayerRating > _battleStats.OldPlayerRating
                        ? _ratingIncreaseColor
                        : _ratingDecreaseColor;
                    // The flash colour follows the direction of change: the increase colour for a
                    // gain, the decrease colour for a loss. The two yoyo loops turn the bar that
                    // colour once and back.
                    m_playerRatingText.FlashText(targetColor,
                        new Vector3(1.2f, 1.2f, 1));
                    AnimateRating();
                    m_leagueProgressFill.DOColor(targetColor, 0.5f).SetEase(Ease.OutExpo).SetLoops(2, LoopType.Yoyo).Play();
                }

                m_leagueProgressFill.DOFillAmount(newProgress, 0.5f).Play();

                // Pulses the next league logo only on the battle that crosses its minimum, that
                // is, when the old rating is below it and the new rating is at or above it.
                if (_battleStats.NewPlayerRating >= nextLeague.MinRating &&
                    _battleStats.OldPlayerRating < nextLeague.MinRating)
                {
                    _nextLeagueImage.transform.DOScale(1.3f, 1.0f).SetEase(Ease.OutExpo).SetLoops(2, LoopType.Yoyo).Play();
                }
            }
        }

        if (_battleStats.ExperienceGained > 0)
        {
            if (expCoroutine != null)
            {
                yield return expCoroutine;
            }

            // Level-up popups are queued after the experience counter finishes, so they appear
            // once its animation is done.
            _popupManager.AddLevelUpPopupsToQueue(_battleStats);
        }

        // Enabling OK waits for the whole popup queue, including the league-up and level-up popups
        // added above.
        _popupManager.AddQueueFinishCallback(EnableOkButton);
        if (_replayFinishedEvent != null)
        {
            EventManager.Send(_replayFinishedEvent);
        }

        yield return null;
    }

    /// <summary>
    /// Counts the rating text from its shown value, the old rating set in SetStats, up or down to
    /// the new rating. The callback checks the text still exists because OnDisable does not kill
    /// this tween.
    /// </summary>
    private void AnimateRating()
    {
        DOVirtual.Float(Convert.ToInt32(m_playerRatingText.text), _battleStats.NewPlayerRating,
            0.5f, value =>
            {
                if (m_playerRatingText != null)
                {
                    m_playerRatingText.text = ((int) value).ToString();
                }
            }).SetTarget(m_playerRatingText).Play();
    }

    public void OkButtonPressed()
    {
        // If a replay is still recording, the result event built in SetStats is sent again before
        // leaving.
        if (ReplayRecordManager.Instance.IsRecording())
        {
            EventManager.Send(_replayFinishedEvent);
        }
        BehaviourSingleton<TrackerManager>.Instance.SendTutorialBattleEnd();

        BehaviourSingleton<Doors>.Instance.Close(null);

        FlowData data = _firstTimeFlow.data;
        // OnBattleEnd lets the first-time flow react first. When that flow sets specialBattleEnd,
        // leaving the battle is left to it instead of ExitBattle.
        data.OnBattleEnd?.Invoke();

        if (!data.specialBattleEnd)
        {
            _battleManager.ExitBattle(null);
        }
    }

    [UsedImplicitly]
    public void ShareVideoPressed()
    {
        if (ReplayRecordManager.Instance.IsEnabled() && ReplayRecordManager.Instance.IsRecorded())
        {
            ReplayRecordManager.Instance.Share();
        }
    }

    public void RestartButtonPressed()
    {
        _battleManager.RestartBattle();
    }

    private void EnableOkButton()
    {
        isReadyToEscapeWindow = true;
        // Skips the button when the text has been destroyed by the time the queue finishes. The OK
        // button is the parent of its text.
        if(m_okButtonText != null)
            m_okButtonText.transform.parent.GetComponent<Button>().interactable = true;
    }

    private void OnDisable()
    {
        // Stops the soft currency tween without completing it, so its callback no longer writes to
        // the text.
        DOTween.Kill(m_softAmount, false);
    }

    GameObject IPopup.gameObject => gameObject;
    bool IEscapeHandler.isActiveAndEnabled => base.isActiveAndEnabled;

    /// <summary>
    /// Returns true whenever the popup is active, even while OK is still locked and the press does
    /// nothing.
    /// </summary>
    bool IEscapeHandler.OnEscapePressed()
    {
        if (isActiveAndEnabled)
        {
            OnEscapePressed();
            return true;
        }
        return false;
    }
}
