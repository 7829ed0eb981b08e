/*
 * Runs a fixed first-time tutorial as a state machine over FlowState values. Each value maps to a
 * FlowData record holding UI permissions, highlight keys, fake battle numbers and a list of
 * localized dialog ids. When achievements finish loading, the saved stage and fake player figures
 * are restored, the per-stage callbacks are wired into the records, and a FlowLoadedEvent is sent.
 * Callers read data for the current stage and invoke its callbacks, which show the next dialog,
 * move highlights and call SetState to advance and persist the stage. Text tags in each dialog
 * choose a blocking or non-blocking popup, and HideNonBlocking reconciles consecutive non-blocking
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using DG.Tweening;
using JetBrains.Annotations;
using UI;
using UI.Popup;
using UnityEngine;
using Zenject;

public class
    FirstTimeFlow : BehaviourSingleton<FirstTimeFlow>
{
    /// <summary>
    /// Enemy ship assets. GetBattleShip picks one by the current stage's fakeShipIndex, which is 0,
    /// 1 and 2 in Battle1, Battle2 and Battle3.
    /// </summary>
    [SerializeField]
    private TextAsset[] m_enemyShips;
    /// <summary>
    /// Blocking popup used when the localized text starts with none of the recognized tags. The
    /// other prefabs are chosen by their tag in CreateDialog.
    /// </summary>
    [SerializeField]
    private TutorialPopup m_popupPrefab;
    [SerializeField]
    private TutorialPopup m_topPopupPrefab;
    [SerializeField]
    private TutorialPopup m_bottomPopupPrefab;
    [SerializeField]
    private TutorialPopup m_middlePopupPrefab;
    [SerializeField]
    private TutorialPopup m_cigarPopupPrefab;
    [SerializeField]
    private TutorialPopup m_cigar2PopupPrefab;
    /// <summary>
    /// Backing field of the FlowState property; only SilentlyMarkTutorialAsCompleted writes it
    /// directly.
    /// </summary>
    private FlowState _flowState;
    /// <summary>
    /// Position in the current stage's dialogs array. ShowDialog advances it and SetState resets it
    /// to 0.
    /// </summary>
    private int _dialogIndex;
    /// <summary>
    /// Per-stage configuration table. Any stage read through data needs an entry here, or the
    /// dictionary lookup throws. Callbacks are not set here; SetCallbacks adds them later. In Buy1,
    /// new int[1] is a one-element array holding 0, so only slot 0 is listed, while Buy2 lists only
    /// slot 1.
    /// </summary>
    private readonly Dictionary<FlowState, FlowData> m_flowDatas = new Dictionary<FlowState, FlowData>
    {
#region Buy1
        {
            FlowState.Buy1,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = true,
                isBuySlotButtonsActive = false,
                isYardSlotButtonsActive = false,
                isPracticeButtonVisible = false,
                isMainMenuVisible = false,

                canBuySlots = new int[1],
                highlight = "buyship",
                dialogs = new[]
                {
                    "%TUTORIAL_1%",
                    "%TUTORIAL_2%"
                }
            }
        },
#endregion

#region Build1
        {
            FlowState.Build1,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = true,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = false,
                isMainMenuVisible = false,
                hideBuildAccept = true,
                isFirstShipBuild = true,
                canDragModulesOut = false,
                isModuleCategoryForced = true,
                isPracticeButtonVisible = false,
                highlight = "buildbutton",
                canUseModules = new[]
                {
                    "Ballistic1x1"
                },
                dialogs = new[]
                {
                    "%TUTORIAL_3%",
                    "%TUTORIAL_4%",
                    "%TUTORIAL_5%",
                    "%TUTORIAL_6%",
                    "%TUTORIAL_7%",
                    "%TUTORIAL_7_1%",
                    "%TUTORIAL_8%"
                },
                helpModuleDrag = new[]
                {
                    "Ballistic1x1"
                },
                moduleCategoryPosition = 0
            }
        },
#endregion

#region Battle1
        {
            FlowState.Battle1,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = true,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = false,
                isMainMenuVisible = false,
                fakeBattleResults = true,
                isPracticeButtonVisible = false,
                battleSoftGain = 1000,
                battleExpGain = 500,
                highlight = "battlebutton",
                dialogs = new[]
                {
                    "%TUTORIAL_9%"
                },
                fakeShipIndex = 0,
                fakeEnemy = true
            }
        },
#endregion

#region TechTree1
        {
            FlowState.Tech1,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = false,
                isTechTreeButtonInteractable = true,
                isPracticeButtonVisible = false,
                isMainMenuVisible = true,

                highlight = "techtree",
                dialogs = new[]
                {
                    "%TUTORIAL_10%",
                    "%TUTORIAL_11%",
                    "%TUTORIAL_12%"
                }
            }
        },
#endregion

#region Build2

        {
            FlowState.Build2,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = true,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = false,
                isSecondShipBuild = true,
                hideBuildAccept = true,
                isMainMenuVisible = false,
                canDragModulesOut = false,
                isModuleCategoryForced = true,
                isPracticeButtonVisible = false,
                canUseModules = new[]
                {
                    "Ballistic1x2"
                },
                helpModuleDrag = new[]
                {
                    "Ballistic1x2"
                },

                highlight = "buildbutton",
                dialogs = new[]
                {
                    "%TUTORIAL_13%",
                    "%TUTORIAL_14%",
                    "%TUTORIAL_15%"
                },
                moduleCategoryPosition = 1
            }
        },
#endregion

#region Battle2
        {
            FlowState.Battle2,
            new FlowData
            {
                isPracticeButtonVisible = false,
                isMainMenuInteractable = false,
                isBattleButtonInteractable = true,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = false,
                isMainMenuVisible = true,
                isYardSlotButtonsActive = false,
                fakeBattleResults = true,
                battleSoftGain = 1900,
                battleExpGain = 500,
                highlight = "battlebutton",
                dialogs = new[]
                {
                    "%TUTORIAL_16%",
                    "%TUTORIAL_16_1%"
                },
                fakeShipIndex = 1,
                fakeEnemy = true
            }
        },
#endregion

#region Buy2
        {
            FlowState.Buy2,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = true,
                isBuySlotButtonsActive = true,
                isYardSlotButtonsActive = false,
                isPracticeButtonVisible = false,

                canBuySlots = new[] {1},
                highlight = "buyship",
                dialogs = new[]
                {
                    "%TUTORIAL_17%",
                    "%TUTORIAL_18%"
                }
            }
        },
#endregion

#region Build3

        {
            FlowState.Build3,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = true,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = false,
                isMainMenuVisible = false,
                hideBuildAccept = true,
                isThirdShipBuild = true,
                canDragModulesOut = true,
                isModuleCategoryForced = false,
                isPracticeButtonVisible = false,
                highlight = "buildbutton",
                helpHoldDrag = new[]
                {
                    "Ballistic1x1"
                },
                dialogs = new[]
                {
                    "%TUTORIAL_19%",
                    "%TUTORIAL_20%"
                },
                moduleCategoryPosition = 0,
                forceModuleInfoTap = true
            }
        },
#endregion

#region Battle3

        {
            FlowState.Battle3,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = true,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = false,
                isMainMenuVisible = true,
                fakeBattleResults = true,
                battleSoftGain = 1900,
                battleExpGain = 500,
                isPracticeButtonVisible = false,
                specialBattleEnd = true,
                highlight = "battlebutton",
                dialogs = new[]
                {
                    "%TUTORIAL_21%"
                },
                fakeShipIndex = 2,
                fakeEnemy = true
            }
        },
#endregion

#region Nickname
        {
            FlowState.Nickname,
            new FlowData
            {
                isMainMenuInteractable = true,
                isBattleButtonInteractable = true,
                isBuildButtonInteractable = true,
                isBuyButtonInteractable = true,
                isYardSlotButtonsActive = true,
                isBuySlotButtonsActive = true,
                isMainMenuVisible = true,
                isPracticeButtonVisible = true,

                fakeBattleResults = false,
                canBuySlots = null,
                canUseModules = null,
                hintSlotUnlock = true,
                canDragModulesOut = true,
                highlightSlotPurchase = true,
                hideBuildAccept = false,
                dialogs = new[]
                {
                    "%TUTORIAL_22%"
                }
            }
        },
#endregion

#region AfterFlow
        {
            FlowState.AfterFlow,
            new FlowData
            {
                isMainMenuInteractable = false,
                isBattleButtonInteractable = false,
                isBuildButtonInteractable = false,
                isBuyButtonInteractable = false,
                isYardSlotButtonsActive = true,
                isBuySlotButtonsActive = true,
                isMainMenuVisible = false,
                isPracticeButtonVisible = true,

                fakeBattleResults = false,
                canBuySlots = null,
                canUseModules = null,
                hintSlotUnlock = true,
                canDragModulesOut = true,
                highlightSlotPurchase = true,
                hideBuildAccept = false,
                fakeEnemy = false,
                moduleCategoryPosition = 0,
                dialogs = new[]
                {
                    "%TUTORIAL_23%",
                    "%TUTORIAL_24%"
                }
            }
        },
#endregion

#region AlmostDone
        {
            FlowState.AlmostDone,
            new FlowData
            {
                isMainMenuInteractable = true,
                isBattleButtonInteractable = true,
                isBuildButtonInteractable = true,
                isBuyButtonInteractable = true,
                isYardSlotButtonsActive = true,
                isBuySlotButtonsActive = true,
                isPracticeButtonVisible = true,
                isMainMenuVisible = true,

                fakeBattleResults = false,
                canBuySlots = null,
                canUseModules = null,
                canDragModulesOut = true,
                hideBuildAccept = false,
                fakeEnemy = false,
                moduleCategoryPosition = 0,
                dialogs = new[]
                {
                    "%TUTORIAL_25%"
                }
            }
        },
#endregion

#region AllDone
        {
            FlowState.AllDone,
            new FlowData
            {
                isMainMenuInteractable = true,
                isBattleButtonInteractable = true,
                isBuildButtonInteractable = true,
                isBuyButtonInteractable = true,
                isYardSlotButtonsActive = true,
                isBuySlotButtonsActive = true,
                isPracticeButtonVisible = true,
                isMainMenuVisible = true,

                fakeBattleResults = false,
                canBuySlots = null,
                canUseModules = null,
                canDragModulesOut = true,
                hideBuildAccept = false,
                fakeEnemy = false,
                moduleCategoryPosition = 0
            }
        }
#endregion
    };
    /// <summary>
    /// Fake player figures shown while the tutorial runs. The public properties below persist each
    /// change, but OnAchievementsLoaded and EnterAfterFlow write these fields directly without
    /// saving.
    /// </summary>
    private int _fakeLevel = 1;
    private int _fakeSoft;
    private int _fakeHard;
    private long _fakeExperience;
    /// <summary>
    /// Non-blocking popup from the latest ShowNonBlocking call. _oldNonBlockingPopup holds the
    /// value it had at the end of the previous ShowDialog, and HideNonBlocking compares the two.
    /// </summary>
    private TutorialPopup _nonBlockingPopup;
    private TutorialPopup _oldNonBlockingPopup;
    /// <summary>
    /// The setter ignores assignments of the current value, so StateChanged fires only on a real
    /// change and receives the new stage.
    /// </summary>
    private FlowState FlowState
    {
        get { return _flowState; }
        set
        {
            if (value == _flowState) { return; }

            _flowState = value;
            StateChanged(_flowState);
        }
    }
    /// <summary>
    /// Set to true when achievements load with the tutorial incomplete; ReallyAllDone clears it.
    /// </summary>
    public bool fakeStatistics { get; private set; }
    /// <summary>
    /// Record for the current stage. It throws if the stage has no entry in m_flowDatas.
    /// </summary>
    public FlowData data
    {
        get { return m_flowDatas[FlowState]; }
    }
    public bool ForcedTap { get; set; }
    /// <summary>
    /// Each fake-figure setter stores the value under its own achievements key and saves the file
    /// at once, so every assignment triggers a save.
    /// </summary>
    public int fakeSoft {
        get { return _fakeSoft; }
        set {
            _fakeSoft = value;
            BehaviourSingleton<Achievements>.Instance.Set ("ftf_soft", _fakeSoft);
            BehaviourSingleton<Achievements>.Instance.SaveFile ();
        }
    }
    public int fakeHard {
        get { return _fakeHard; }
        set {
            _fakeHard = value;
            BehaviourSingleton<Achievements>.Instance.Set ("ftf_hard", _fakeHard);
            BehaviourSingleton<Achievements>.Instance.SaveFile ();
        }
    }
    public int fakeLevel {
        get { return _fakeLevel; }
        set {
            _fakeLevel = value;
            BehaviourSingleton<Achievements>.Instance.Set("ftf_level", _fakeLevel);
            BehaviourSingleton<Achievements>.Instance.SaveFile();
        }
    }
    /// <summary>
    /// Kept as a long in memory, but cast to int when stored; values outside the int range wrap.
    /// </summary>
    public long fakeExperience {
        get { return _fakeExperience; }
        set {
            _fakeExperience = value;
            BehaviourSingleton<Achievements>.Instance.Set ("ftf_exp", (int) _fakeExperience);
            BehaviourSingleton<Achievements>.Instance.SaveFile ();
        }
    }
    /// <summary>
    /// Starter tech list, rebuilt on every achievements load; Ballistic1x2 is added once the stage
    /// is past Tech1.
    /// </summary>
    public List<string> fakeTechs { get; } = new List<string>();
    /// <summary>
    /// The events start with empty delegates so they can be invoked without a null check.
    /// </summary>
    public event Action<FlowState> StateChanged = delegate { };
    public event Action Tech1TechUnlock = delegate { };
    public event Action Build2YardEnter = delegate { };
    /// <summary>
    /// Writes the backing field directly. StateChanged is not raised, _dialogIndex is left
    /// unchanged and nothing is saved; compare SetState.
    /// </summary>
    public void SilentlyMarkTutorialAsCompleted()
    {
        _flowState = FlowState.AllDone;
    }
    /// <summary>
    /// Subscribes to the achievements-loaded event, which starts all restoring in
    /// OnAchievementsLoaded. Nothing is attached when m_isDestroyed is set; OnDisable detaches the
    /// handler.
    /// </summary>
    private void OnEnable()
    {
        if (m_isDestroyed) { return; }

        EventManager.Attach<Achievements.AchievementsLoadedEvent>(OnAchievementsLoaded);
    }
    private void OnDisable()
    {
        EventManager.Detach<Achievements.AchievementsLoadedEvent>(OnAchievementsLoaded);
    }
    private void OnAchievementsLoaded(Achievements.AchievementsLoadedEvent e)
    {
        // Players at level 3 or above skip the tutorial, whatever stage was saved.
        if ( Singleton<PlayerData>.Instance.PlayerLevel >= 3 )
        {
            FlowState = FlowState.AllDone;
        }
        else
        {
            // The saved stage is the int that SetState stored under "ftf", cast back to the enum.
            FlowState = (FlowState)BehaviourSingleton<Achievements>.Instance.Get("ftf");
        }
        _fakeSoft = BehaviourSingleton<Achievements>.Instance.Get("ftf_soft");
        _fakeHard = BehaviourSingleton<Achievements>.Instance.Get("ftf_hard");
        _fakeLevel = BehaviourSingleton<Achievements>.Instance.Get("ftf_level");
        _fakeExperience = BehaviourSingleton<Achievements>.Instance.Get("ftf_exp");

        fakeTechs.Clear();
        fakeTechs.Add("Ballistic1x1");
        fakeTechs.Add("Armor1x1");
        fakeTechs.Add("Reactor1x1");
        fakeTechs.Add("Engine1x1");
        // Relies on the enum's numeric order: any stage declared after Tech1 counts as past it.
        if (FlowState > FlowState.Tech1) { fakeTechs.Add("Ballistic1x2"); }

        // A stored level of 0 is raised to 1.
        if (_fakeLevel == 0) { _fakeLevel = 1; }
        // Resuming at certain stages replaces the saved figures with fixed ones. For example,
        // Battle3 gives level 2, 2150 soft, 0 hard and 100 experience, and AfterFlow gives level
        // 2, 4050 soft and 50 hard.
        if (FlowState == FlowState.Tech1) { _fakeSoft = 1000; }
        if (FlowState == FlowState.Battle1)
        {
            _fakeExperience = 0;
            _fakeHard = 0;
            _fakeSoft = 0;
            _fakeLevel = 1;
        }
        if (FlowState == FlowState.Battle2)
        {
            _fakeExperience = 500;
            _fakeHard = 0;
            _fakeSoft = 250;
            _fakeLevel = 1;
        }
        if (FlowState == FlowState.Battle3)
        {
            _fakeExperience = 100;
            _fakeHard = 0;
            _fakeSoft = 2150;
            _fakeLevel = 2;
        }
        if (FlowState == FlowState.AfterFlow)
        {
            _fakeLevel = 2;
            _fakeSoft = 4050;
            _fakeHard = 50;
        }
        // Computed after the stage is final, so a player moved to AllDone above gets false.
        fakeStatistics = !IsCompleted();

        // Callbacks are wired on every load and replace earlier assignments with the same
        // handlers.
        SetCallbacks();

        // A saved Nickname stage sends the player straight to the name prompt scene, with the same
        // figures that EnterAfterFlow sets.
        if ( FlowState == FlowState.Nickname )
        {
            _fakeLevel = 2;
            _fakeSoft = 4050;
            _fakeHard = 50;

            BehaviourSingleton<Doors>.Instance.CloseAndChangeScene(SceneName.NamePrompt);
        }

        // Sent last, once the stage, figures and callbacks are ready, carrying the restored stage.
        EventManager.Send(new FlowLoadedEvent(FlowState));
    }
    /// <summary>
    /// Wires each stage's handlers into its FlowData. Transitions run: Buy1 ship bought to Build1,
    /// Build1 ship built to Battle1, Battle1 battle end to Tech1, Tech1 tech unlock to Build2,
    /// Build2 built to Battle2, Battle2 end to Buy2, Buy2 bought to Build3, Build3 built to
    /// Battle3, Battle3 end to Nickname, AfterFlow slot purchase to AlmostDone, and AlmostDone yard
    /// entry to AllDone. A callback that a stage never gets stays null.
    /// </summary>
    private void SetCallbacks()
    {
        m_flowDatas[FlowState.Buy1].OnShipBought = EnterBuild1;
        m_flowDatas[FlowState.Buy1].OnEnterBuy = EnterBuy1;
        // On every yard entry during Buy1, sends the tutorial start event and then shows the next
        // dialog.
        m_flowDatas[FlowState.Buy1].OnEnterYard = delegate
        {
            TrackerManager.Instance.SendEvent(TrackEventName.TE_TutorialStart);
            ShowDialog();
        };

        m_flowDatas[FlowState.Build1].OnEnterYard = ShowDialog;
        m_flowDatas[FlowState.Build1].OnShipModifyComplete = delegate
        {
            // Locks the module UI before prompting the player to accept the build. Build3's
            // handler leaves it unlocked.
            ModuleUIHandler.Instance.Lock();
            ShowDialogHighlightAccept();
        };
        m_flowDatas[FlowState.Build1].OnShipBuilt = EnterBattle1;
        m_flowDatas[FlowState.Build1].OnEnterBuild = OnEnterBuild1;

        m_flowDatas[FlowState.Battle1].OnEnterYard = EnterYardBeforeBattle;
        m_flowDatas[FlowState.Battle1].OnBattleEnd = EnterTech1;
        m_flowDatas[FlowState.Battle1].OnBattleStart = HideDialog;

        m_flowDatas[FlowState.Tech1].OnEnterYard = ShowDialog;
        m_flowDatas[FlowState.Tech1].OnEnterTechTree = OnEnterTechTree;
        m_flowDatas[FlowState.Tech1].OnTechUnlock = OnTechUnlocked;

        m_flowDatas[FlowState.Build2].OnEnterYard = OnBuild2EnterYard;
        m_flowDatas[FlowState.Build2].OnEnterBuild = OnBuild2EnterBuild;
        m_flowDatas[FlowState.Build2].OnShipModifyComplete = delegate
        {
            ModuleUIHandler.Instance.Lock();
            ShowDialogHighlightAccept();
        };
        m_flowDatas[FlowState.Build2].OnShipBuilt = EnterBattle2;

        m_flowDatas[FlowState.Battle2].OnEnterYard = EnterYardBeforeBattle;
        m_flowDatas[FlowState.Battle2].OnBattleEnd = EnterBuy2;
        m_flowDatas[FlowState.Battle2].OnBattleStart = HideDialog;

        m_flowDatas[FlowState.Buy2].OnShipBought = EnterBuild3;
        m_flowDatas[FlowState.Buy2].OnEnterBuy = OnEnterBuy2;
        m_flowDatas[FlowState.Buy2].OnEnterYard = ShowDialog;
        m_flowDatas[FlowState.Buy2].OnChangeSlot = OnBuy2SlotChanged;

        m_flowDatas[FlowState.Build3].OnEnterYard = ShowDialog;
        m_flowDatas[FlowState.Build3].OnEnterBuild = OnEnterBuild3;
        m_flowDatas[FlowState.Build3].OnShipBuilt = EnterBattle3;
        m_flowDatas[FlowState.Build3].OnShipModifyComplete = delegate
        {
            ShowDialogHighlightAccept();
        };

        m_flowDatas[FlowState.Battle3].OnEnterYard = EnterYardBeforeBattle;
        m_flowDatas[FlowState.Battle3].OnBattleEnd = EnterAfterFlow;
        m_flowDatas[FlowState.Battle3].OnBattleStart = HideDialog;

        m_flowDatas[FlowState.AfterFlow].OnEnterYard = ShowDialog;
        m_flowDatas[FlowState.AfterFlow].OnChangeSlot = OnAfterFlowSlotChanged;
        m_flowDatas[FlowState.AfterFlow].OnSlotPurchase = EnterAllDone;

        m_flowDatas[FlowState.AlmostDone].OnEnterYard = ReallyAllDone;
    }
    /// <summary>
    /// Runs on yard entry during AlmostDone. It drops the fake statistics, shows the next
    /// AlmostDone dialog, then finishes; the dialog is chosen before SetState resets the index.
    /// </summary>
    private void ReallyAllDone()
    {
        fakeStatistics = false;
        ShowDialog();
        SetState(FlowState.AllDone);
    }
    /// <summary>
    /// Shows the next dialog and moves to AfterFlow once the current stage's dialogs are used up.
    /// With 2 dialogs, the second call raises _dialogIndex to 2, which triggers the move.
    /// </summary>
    private void ShowLastDialogs()
    {
        ShowDialog();
        if ( _dialogIndex >= m_flowDatas[FlowState].dialogs.Count() )
        {
            SetState(FlowState.AfterFlow);
        }
    }
    private void ShowDialogHighlightAccept()
    {
        ShowDialog();
        FTFHighlighter.Instance.HighlightBuildAccept();
    }
    /// <summary>
    /// Closes the current non-blocking popup if there is one; blocking popups are not touched.
    /// </summary>
    public void HideDialog()
    {
        if ( _nonBlockingPopup != null )
        {
            _nonBlockingPopup.Close();
        }
    }
    private void EnterBuild1()
    {
        SetState(FlowState.Build1);
    }
    /// <summary>
    /// When Build1's build screen opens, this also registers the start time with achievements.
    /// </summary>
    private void OnEnterBuild1()
    {
        BehaviourSingleton<Achievements>.Instance.RegisterStartTime();
        ShowDialog();
        FTFHighlighter.Instance.StopHighlight();
    }
    private void EnterBuy1()
    {
        ShowDialog();
        FTFHighlighter.Instance.HighlightBuyButton();
    }
    private void EnterTech1()
    {
        SetState(FlowState.Tech1);
    }
    private void EnterBattle1()
    {
        SetState(FlowState.Battle1);
    }
    private void EnterYardBeforeBattle()
    {
        FTFHighlighter.Instance.HighlightBattleButton();
        ShowDialog();
    }
    public void ShowDialog()
    {
        ShowDialog(null);
    }
    /// <summary>
    /// A non-empty textId is shown as given and does not move through the stage's list. Otherwise
    /// the dialog at _dialogIndex is shown and the index advanced; once the list is used up,
    /// nothing new appears. HideNonBlocking runs in every case, so a leftover non-blocking popup is
    /// closed or replaced even when nothing new is shown.
    /// </summary>
    public void ShowDialog(string textId, int partIndex = 0)
    {
        if ( false == string.IsNullOrEmpty(textId) )
        {
            CreateDialog(textId, partIndex);
        }
        else if ( null != data.dialogs && data.dialogs.Length > _dialogIndex )
        {
            CreateDialog(data.dialogs[_dialogIndex], partIndex);
            ++_dialogIndex;
        }
        HideNonBlocking();
    }
    /// <summary>
    /// Localizes the id, picks the requested [BR]-separated part when there are several, and routes
    /// by the part's leading tag. The tag length (5, 8, 8, 7 or 8) is passed on so the popup skips
    /// it. [TOP], [BOTTOM] and [MIDDLE] go to non-blocking popups; [CIGAR], [CIGAR2] and untagged
    /// text go to blocking popups from PopupManager. The popup receives the id, part and tag
    /// length, not the resolved text.
    /// </summary>
    private void CreateDialog(string textId, int partIndex = 0)
    {
        var fullText = Utils.Localization.Localizer.Instance.Convert(textId);
        // Empty pieces are dropped, so "A[BR][BR]B" yields two parts and partIndex 1 selects "B".
        // With a single part, partIndex is not used here.
        var splits = fullText.Split(new []{"[BR]"}, StringSplitOptions.RemoveEmptyEntries);
        if ( splits.Length > 1)
        {
            fullText = splits[partIndex];
        }

        if ( fullText.Substring(0, 5) == "[TOP]" )
        {
            ShowNonBlocking(m_topPopupPrefab, textId, partIndex, 5);
        }
        else if ( fullText.Substring(0, 8) == "[BOTTOM]" )
        {
            ShowNonBlocking(m_bottomPopupPrefab, textId, partIndex, 8);
        }
        else if ( fullText.Substring(0, 8) == "[MIDDLE]" )
        {
            ShowNonBlocking(m_middlePopupPrefab, textId, partIndex, 8);
        }
        else if ( fullText.Substring(0, 7) == "[CIGAR]" )
        {
            var popup = PopupManager.Instance.CreatePopup(m_cigarPopupPrefab);
            popup.SetText(textId, partIndex, 7);
        }
        else if ( fullText.Substring(0, 8) == "[CIGAR2]" )
        {
            var popup = PopupManager.Instance.CreatePopup(m_cigar2PopupPrefab);
            popup.SetText(textId, partIndex, 8);
        }
        else
        {
            var popup = PopupManager.Instance.CreatePopup(m_popupPrefab);
            popup.SetText(textId, partIndex);
        }
        // Reported for every dialog shown, with its id and part.
        TrackerManager.Instance.SendTutorialDialogAppeared(textId, partIndex);
    }
    /// <summary>
    /// Naming the instance after its prefab lets HideNonBlocking recognize two popups of the same
    /// kind.
    /// </summary>
    private void ShowNonBlocking(TutorialPopup prefab, string textId, int partIndex = 0, int indexFrom = 0)
    {
        _nonBlockingPopup = PopupManager.Instance.CreatePopup(prefab);
        _nonBlockingPopup.name = prefab.name;
        _nonBlockingPopup.SetText(textId, partIndex, indexFrom);
    }
    /// <summary>
    /// Compares the popup left by the previous call with the current one. If they are the same
    /// object, no new non-blocking popup appeared, so it is closed and cleared. If they share a
    /// prefab name, the new one shows its text without the opening animation and the old one is
    /// destroyed at once. Otherwise the old one is closed. For example, [TOP] then [TOP] swaps in
    /// place, while [TOP] then a blocking popup closes the top one.
    /// </summary>
    private void HideNonBlocking()
    {
        if ( _oldNonBlockingPopup != null )
        {
            if ( _oldNonBlockingPopup == _nonBlockingPopup )
            {
                _nonBlockingPopup.Close();
                _nonBlockingPopup = null;
            }
            else if ( _oldNonBlockingPopup != null && _oldNonBlockingPopup.name == _nonBlockingPopup.name )
            {
                _nonBlockingPopup.DontAnimate = true;
                _nonBlockingPopup.AnimateText();
                Destroy(_oldNonBlockingPopup.gameObject);
            }
            else if ( _oldNonBlockingPopup != null )
            {
                _oldNonBlockingPopup.Close();
            }
        }

        _oldNonBlockingPopup = _nonBlockingPopup;
    }
    private void EnterBuild3()
    {
        SetState(FlowState.Build3);
    }
    private void OnEnterBuild3()
    {
        ShowDialog();
        FTFHighlighter.Instance.StopHighlight();
    }
    /// <summary>
    /// Acts only when slot 1, the slot Buy2 allows buying, is selected: it highlights the buy
    /// button and disables the slot arrows.
    /// </summary>
    private void OnBuy2SlotChanged(int slot)
    {
        if (slot != 1)
        {
            return;
        }

        FTFHighlighter.Instance.HighlightBuyButton();
        ShipyardUI.Instance.DisableSlotArrows();
    }
    private void EnterBuy2()
    {
        SetState(FlowState.Buy2);
    }
    private void OnEnterBuy2()
    {
        FTFHighlighter.Instance.HighlightBuyButton();
        ShowDialog();
    }
    private void EnterBattle2()
    {
        SetState(FlowState.Battle2);
    }
    /// <summary>
    /// Order matters. The dialog is shown and Tech1TechUnlock is raised while still in Tech1, so
    /// listeners see Tech1; SetState then moves to Build2 and resets the dialog index.
    /// </summary>
    private void OnTechUnlocked()
    {
        ShowDialog();
        FTFHighlighter.Instance.HighlightShipyardButton();
        Tech1TechUnlock();
        SetState(FlowState.Build2);
    }
    /// <summary>
    /// Raises Build2YardEnter after the highlight and the dialog.
    /// </summary>
    private void OnBuild2EnterYard()
    {
        FTFHighlighter.Instance.HighlightBuildButton();
        ShowDialog();
        Build2YardEnter();
    }
    private void OnBuild2EnterBuild()
    {
        ShowDialog();
        FTFHighlighter.Instance.StopHighlight();
    }
    private void OnEnterTechTree()
    {
        ShowDialog();
    }
    private void EnterBattle3()
    {
        SetState(FlowState.Battle3);
    }
    private void EnterAllDone()
    {
        SetState(FlowState.AlmostDone);
    }
    /// <summary>
    /// Reached when Battle3 ends. It sets level 2, 4050 soft and 50 hard directly without saving,
    /// moves to Nickname, and closes the doors into the name prompt scene.
    /// </summary>
    private void EnterAfterFlow()
    {
        _fakeLevel = 2;
        _fakeSoft = 4050;
        _fakeHard = 50;
        SetState(FlowState.Nickname);
        BehaviourSingleton<Doors>.Instance.CloseAndChangeScene(SceneName.NamePrompt);
    }
    /// <summary>
    /// Only slot 1 during AfterFlow disables the slot arrows and shows the next dialog.
    /// </summary>
    private void OnAfterFlowSlotChanged ( int slot )
    {
        if ( slot == 1 )
        {
            ShipyardUI.Instance.DisableSlotArrows ();
            ShowDialog();
        }
    }
    /// <summary>
    /// Always resets the dialog index and saves and uploads the stage, even when newState equals
    /// the current stage; in that case StateChanged is not raised. Reaching AllDone sends the
    /// tutorial finish event.
    /// </summary>
    public void SetState(FlowState newState)
    {
        _dialogIndex = 0;
        FlowState = newState;

        BehaviourSingleton<Achievements>.Instance.Set("ftf", (int)FlowState);
        BehaviourSingleton<Achievements>.Instance.SaveFile();
        BehaviourSingleton<Achievements>.Instance.UploadFile();

        if ( newState == FlowState.AllDone )
        {
            TrackerManager.Instance.SendEvent(TrackEventName.TE_TutorialFinish);
        }
    }
    public FlowState GetCurrentState()
    {
        return FlowState;
    }
    /// <summary>
    /// Returns the text of the enemy ship asset at the stage's fakeShipIndex; stages that don't set
    /// it use index 0.
    /// </summary>
    internal string GetBattleShip()
    {
        return m_enemyShips[data.fakeShipIndex].text;
    }
    /// <summary>
    /// Shows the next dialog, then scales the drag helper at the first empty cell of a Ship found
    /// in the scene.
    /// </summary>
    public void ShowTapHint()
    {
        ShowDialog();
        var ship = FindObjectOfType<Ship>();
        var helper = HelpModuleDrag.Instance;
        ship.InvokeOnFirstEmptyCell<ShipCell>(cell => { helper.ScaleAtPosition(cell); });
    }
    public bool IsBuyState()
    {
        return FlowState.Buy1 == FlowState || FlowState.Buy2 == FlowState;
    }
    /// <summary>
    /// Covers Battle1 and Battle2 only.
    /// </summary>
    public bool IsBattleState()
    {
        return FlowState.Battle1 == FlowState || FlowState.Battle2 == FlowState;
    }
    public bool IsAfterFlow()
    {
        return FlowState.AllDone == FlowState || FlowState.AlmostDone == FlowState || FlowState.AfterFlow == FlowState;
    }
    /// <summary>
    /// Only AllDone counts as completed; AfterFlow and AlmostDone do not.
    /// </summary>
    public bool IsCompleted()
    {
        return FlowState.AllDone == FlowState;
    }
}

/// <summary>
/// Plain per-stage settings record, filled by the m_flowDatas initializer and by SetCallbacks.
/// Unset numbers are 0, and unset arrays and actions are null, except helpModuleDrag and
/// helpHoldDrag, which start as empty arrays.
/// </summary>
public class FlowData
{
    public bool canDragModulesOut;
    public bool isMainMenuInteractable;
    public bool isMainMenuVisible;
    public bool isBattleButtonInteractable;
    public bool isBuildButtonInteractable;
    public bool isBuyButtonInteractable;
    public bool isTechTreeButtonInteractable;
    public bool isBuySlotButtonsActive;
    public bool isYardSlotButtonsActive;
    public bool isFirstShipBuild;
    public bool isSecondShipBuild;
    public bool fakeBattleResults;
    public int battleHardGain;
    public int battleSoftGain;
    public int battleExpGain;
    public int shipBuildIndex;
    public int[] canBuySlots;
    public string[] canUseModules;
    /// <summary>
    /// Handlers assigned by SetCallbacks; they stay null wherever a stage assigns none.
    /// </summary>
    public Action OnShipBought;
    public Action OnShipBuilt;
    public Action OnEnterYard;
    public Action OnEnterBuy;
    public Action OnEnterBuild;
    public Action OnShipModifyComplete;
    public Action OnBattleEnd;
    public Action OnBattleStart;
    public Action OnEnterTechTree;
    public Action OnTechUnlock;
    public Action OnSlotPurchase;
    public Action<int> OnChangeSlot;
    public Action OnDialogShown;
    public string[] dialogs;
    public int modulesPlaced;
    public bool isModuleCategoryForced;
    public bool isThirdShipBuild;
    public bool specialBattleEnd;
    public bool hintSlotUnlock;
    public bool hideBuildAccept;
    public bool isPracticeButtonVisible;
    public string highlight;
    public bool highlightSlotPurchase;
    public int fakeShipIndex;
    public bool fakeEnemy;
    public float moduleCategoryPosition;
    public bool forceModuleInfoTap;
    public string[] helpModuleDrag = new string[0];
    public string[] helpHoldDrag = new string[0];
}

/// <summary>
/// Carries the stage that OnAchievementsLoaded restored.
/// </summary>
public class FlowLoadedEvent : EventManager.IEvent
{
    public FlowState State { get; }
    public FlowLoadedEvent(FlowState state)
    {
        State = state;
    }
}
