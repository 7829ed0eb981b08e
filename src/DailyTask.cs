/*
 * Shows one daily quest card. Init asks DailyQuestService for the reward at the player's level and
 * fills the two reward slots. It then calls UpdateButtons, which reads progress counters from the
 * Achievements singleton and switches between the action, claim and completed widgets. Claiming
 * sends the quest number to ServerManager, and the claimed state is read back from
 * PlayerData.DailyQuestClaimed, which stores quest numbers as strings. The action button closes
 * the enclosing DailyActivitiesPopup and opens the screen where the quest is done. DailyTaskTotal
 * reuses the same widgets for a final card whose progress is the number of claimed sub-quests out
 * of six.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI;
using UI.Popup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.Assertions;
using Zenject;

public class DailyTask : MonoBehaviour
{
    [SerializeField] private Button _buttonClaim;
    [FormerlySerializedAs("_buttonPerfom")][SerializeField] private Button _buttonTaskAction;
    [SerializeField] private GameObject _completed;
    [SerializeField] private Text _counter;
    /// <summary>
    /// Quest id: it picks the progress counter, the reward settings key and the navigation target,
    /// and is passed as a string to the service, the server and the claimed list.
    /// </summary>
    [SerializeField] private int _dailyNumber;
    [SerializeField] private Image _progressBar;

    [SerializeField] private Text currencyCount1;
    [SerializeField] private Text currencyCount2;
    [SerializeField] private Sprite imageHard;
    [SerializeField] private Sprite imageSoft;
    [SerializeField] private Sprite imageXP;
    [SerializeField] private Image obj1;
    [SerializeField] private Image obj2;

    [Inject] private readonly Settings _settings;
    [Inject] private readonly Data.PlayerData _playerData;
    [Inject] private readonly PopupManager _popupManager;
    [Inject] private readonly DailyQuests.DailyQuestService _dailyQuestService;
    [Inject] protected readonly ServerManager ServerManager;

    /// <summary>
    /// True once the id, as a string, is in the player's claimed list; e.g. id 3 counts as claimed
    /// when the list contains "3".
    /// </summary>
    public bool IsRewardClaimed => _playerData.DailyQuestClaimed.Contains(_dailyNumber.ToString());

    private Achievements Achievements => BehaviourSingleton<Achievements>.Instance;
    protected int DailyNumber => _dailyNumber;
    protected Button ButtonClaim => _buttonClaim;
    protected GameObject Completed => _completed;
    protected Text Counter => _counter;
    protected Image ProgressBar => _progressBar;

    protected virtual void Awake()
    {
        // The bar starts full and the claim button disabled until Start runs Init, whose
        // UpdateButtons applies the real progress.
        _progressBar.fillAmount = 1;
        _buttonClaim.onClick.AddListener(TakeReward);
        _buttonClaim.interactable = false;
        if (_completed != null)
            _completed.SetActive(false);

        if (_buttonTaskAction != null)
            _buttonTaskAction.onClick.AddListener(TaskMove);
    }

    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Values below one million print in full with invariant formatting; larger ones are divided by
    /// 1000 and suffixed K, so 2500000 shows as 2500K.
    /// </summary>
    private string FormatCount(float val)
    {
        if (val < 1000000)
            return val.ToString(System.Globalization.CultureInfo.InvariantCulture);
        else
            val = val / 1000;
        return val + "K";
    }

    internal void Init()
    {
        var playerLevel = _playerData.PlayerLevel;
        var reward = _dailyQuestService.GetRewardSettings(_dailyNumber.ToString(), playerLevel);
        var currency1 = reward.RewardSoft;
        var currency2 = reward.RewardHard;
        var prizeXp = reward.Xp;

        // The first slot shows soft currency if there is any, otherwise hard currency; the second
        // shows XP if there is any, otherwise hard currency, so a reward with only hard currency
        // shows it in both slots.
        if (currency1 != 0)
        {
            currencyCount1.text = FormatCount(currency1);
            obj1.sprite = imageSoft;
        }
        else
        {
            currencyCount1.text = FormatCount(currency2);
            obj1.sprite = imageHard;
        }

        if (prizeXp != 0)
        {
            currencyCount2.text = FormatCount(prizeXp);
            obj2.sprite = imageXP;
        }
        else
        {
            currencyCount2.text = FormatCount(currency2);
            obj2.sprite = imageHard;
        }

        UpdateButtons();
    }

    /// <summary>
    /// Each handled id maps to one Achievements counter and a goal; e.g. id 2 with 3 wins shows
    /// 3/5, fill 0.6, not completed. Id 5 takes its goal from DailyLosingMax. Ids without a branch,
    /// such as 4, keep completed false and leave the counter and bar as they were.
    /// </summary>
    protected virtual void UpdateButtons()
    {
        var completed = false;
        if (_dailyNumber == 1)
        {
            _counter.text = Achievements.daily20Battles + "/12";
            _progressBar.fillAmount = Achievements.daily20Battles / 12f;
            completed = Achievements.daily20Battles >= 12;
        }
        else if (_dailyNumber == 2)
        {
            _counter.text = Achievements.daily10BattlesWin + "/5";
            _progressBar.fillAmount = Achievements.daily10BattlesWin / 5f;
            completed = Achievements.daily10BattlesWin >= 5;
        }
        else if (_dailyNumber == 3)
        {
            _counter.text = Achievements.dailyWins3 + "/3";
            _progressBar.fillAmount = Achievements.dailyWins3 / 3f;
            completed = Achievements.dailyWins3 >= 3;
        }
        else if (_dailyNumber == 5)
        {
            var score = Achievements.DailyLosing;
            var goal = Achievements.DailyLosingMax;
            var fill = score * 1f / goal;
            _counter.text = $"{score}/{goal}";
            _progressBar.fillAmount = fill;
            completed = score >= goal;
        }
        else if (_dailyNumber == 6)
        {
            _counter.text = Achievements.dailyClaimRewardsFriends + "/1";
            _progressBar.fillAmount = Achievements.dailyClaimRewardsFriends / 1f;
            completed = Achievements.dailyClaimRewardsFriends >= 1;
        }
        else if (_dailyNumber == 7)
        {
            _counter.text = Achievements.dailyFreePurchases + "/1";
            _progressBar.fillAmount = Achievements.dailyFreePurchases / 1f;
            completed = Achievements.dailyFreePurchases >= 1;
        }

        // The action button shows while the quest is unfinished, the claim button once it is
        // finished but unclaimed, and the completed mark after claiming.
        var claimed = IsRewardClaimed;
        _buttonTaskAction.gameObject.SetActive(!claimed && !completed);
        _buttonClaim.gameObject.SetActive(!claimed && completed);
        _buttonClaim.interactable = !claimed && completed;
        _completed.SetActive(claimed);
    }

    /// <summary>
    /// The claim button hides and the completed mark shows at once, before the server call;
    /// IsRewardClaimed turns true only when the id reaches PlayerData.
    /// </summary>
    protected virtual void TakeReward()
    {
        if (!IsRewardClaimed && _buttonClaim.interactable)
        {
            _buttonClaim.gameObject.SetActive(false);
            _completed.SetActive(true);
            ServerManager.GetDailyQuestReward(_dailyNumber.ToString());
        }
    }
    
    private void TaskMove()
    {
        // The popup closes first so the target screen is visible; id 4 navigates only from player
        // level 6, and ids other than 4, 6 and 7 do nothing beyond closing.
        var popup = GetComponentInParent<DailyActivitiesPopup>();
        if (popup != null) popup.Close();
        
        if (_dailyNumber == 4)
        {
            if (_playerData.PlayerLevel >= 6)
            {
                EventManager.Send(new PlayerMenuTabRequested(PlayerMenuTabType.Ffa));
                FTFHighlighter.Instance.GoToFFADQ();
            }
        }
        else if (_dailyNumber == 6)
        {
            // FlagGoToFriend is true only while the tab switch and friends navigation run, so code
            // reached from those calls can tell the visit came from this quest.
            _dailyQuestService.FlagGoToFriend = true;
            EventManager.Send(new PlayerMenuTabRequested(PlayerMenuTabType.Social));
            SocialNavigation.Instance.GoToFriends();
            _dailyQuestService.FlagGoToFriend = false;
        }
        else if (_dailyNumber == 7)
        {
            _popupManager.ShowShopFromdaily();
        }
    }
}

public class DailyTaskTotal : DailyTask
{
    [SerializeField] private Text _textFinalReward;
    [SerializeField] private List<DailyTask> _subTasks;

    /// <summary>
    /// Number of kept sub-tasks whose rewards are claimed; refreshed before each claim check and
    /// redraw.
    /// </summary>
    private int _completedCount;

    protected override void Awake()
    {
        base.Awake();

        // Keeps only sub-tasks that are active and enabled at Awake, so hidden quests never count
        // toward the total.
        _subTasks = _subTasks.Where(x => x.isActiveAndEnabled).ToList();
    }

    private void UpdateCounter()
    {
        _completedCount = _subTasks.Count(x => x.IsRewardClaimed);
    }

    protected override void TakeReward()
    {
        UpdateCounter();
        // The final reward needs exactly six claimed sub-quests and an interactable button, which
        // UpdateButtons enables only while the final reward is unclaimed.
        if (_completedCount == 6 && ButtonClaim.interactable)
        {
            ButtonClaim.interactable = false;
            _textFinalReward.gameObject.SetActive(false);
            Completed.SetActive(true);

            ServerManager.GetDailyQuestReward(DailyNumber.ToString());
        }
    }

    protected override void UpdateButtons()
    {
        UpdateCounter();
        var claimed = IsRewardClaimed;
        // The claim button stays visible until claimed but is interactable only with all six done;
        // e.g. 4 claimed shows 4/6 with a fill of about 0.67.
        var allCompleted = _completedCount == 6;
        ButtonClaim.gameObject.SetActive(!claimed);
        Counter.text = $"{_completedCount}/6";
        ProgressBar.fillAmount = _completedCount / 6f;
        ButtonClaim.interactable = !claimed && allCompleted;
        _textFinalReward.gameObject.SetActive(!claimed);
        Completed.SetActive(claimed);
    }
}
