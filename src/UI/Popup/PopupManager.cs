/*
 * A scene-wide singleton creates popups by instantiating prefabs through the Zenject container
 * onto a UI canvas, and tracks which popups are open. Prefabs in _popupPrefabs are indexed by
 * concrete type in Awake so the generic CreatePopup<T> can find them; other popups come from
 * dedicated serialized fields. Popups report themselves through OnPopupShown and OnPopupClosed,
 * which keep the open list used by escape handling, the IsAnyPopupOpened queries and the two
 * events. Deferred display has three paths: a PopupQueue for rewards and level-ups, a phrase queue
 * cycled through one DialogPopup, and a player-menu queue drained in Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Battle;
using Campaign;
using Data;
using Data.Boosters;
using Data.Modules;
using Data.Purchases;
using Data.SpecialOffer;
using DailyQuests;
using GalaxyExploration;
using GameResources;
using IntegrationTests.Steps;
using JetBrains.Annotations;
using Server;
using ShipBuilding;
using ShipBuilding.Modules;
using UI.Controls;
using UI.ModuleParameterUpgrade;
using UI.SpecialOffers;
using UI.GalacticExploration;
using Leagues;
using Purchases;
using SpecialOffers;
using Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{
	/// <summary>
	/// Создает попапы, следит за их жизненным циклом
	/// </summary>
	public class PopupManager : BehaviourSingleton<PopupManager>, IEscapeHandler
	{
		/// <summary>
		/// The events start with empty handlers, so they can be raised without a null check even
		/// when nothing has subscribed.
		/// </summary>
		public event Action<IPopup> PopupShown = a => { };
		public event Action<IPopup> PopupClosed = a => { };
		public event Action DialogQueueIsEnded = () => { };

		[SerializeField]
		private RectTransform _normalCanvas;
		[SerializeField]
		private RectTransform _errorCanvas;

		[SerializeField]
		private ErrorPopup _errorPopup;
		[SerializeField]
		private SalePopup _salePopup;
		[SerializeField]
		private SalePopup _antisalePopup;
		[SerializeField]
		private YesNoPopup m_yesNoPopup;
		[SerializeField]
		private YesNoPopup _loginConfirmPopup;
		[SerializeField]
		private YesNoPopup m_rateGamePrefab;
		[SerializeField]
		private Popup _socialNetworkSelectPopup;
		[SerializeField]
		private Popup _vkGroupSelectPopup;
		[SerializeField]
		private Popup _ffaGuide;
		[SerializeField]
		private Popup _dailyActivitiesPopup;
		[SerializeField]
		private GenericPopup m_okPopupPrefab;
		[SerializeField]
		private GenericPopup _pilotsHiredPopup;
		[SerializeField]
		private GenericPopup _campaignGuideB;
		[SerializeField]
		private GenericPopup _campaignGuideC;
		[SerializeField]
		private LoadingPopup m_loadingPopup;

		/// <summary>
		/// CloseAllOpenedPopups compares these names against child GameObject names and leaves any
		/// match open.
		/// </summary>
		[SerializeField]
		string[] alwaysActivePopups = new string[]
		{
			"LoadingPopup"
		};

		[SerializeField]
		private Popup[] _popupPrefabs;

		[Inject]
		private readonly BlueprintDatabase _blueprintDatabase;
		[Inject]
		private readonly DailyQuestService _dailyQuestService;
		[Inject]
		private readonly PlayerData _playerData;
		[Inject]
		private readonly Localizer _localizer;
		[Inject]
		private readonly Settings _settings;
		[Inject]
		private readonly TutorialManager _tutorialManager;
		[Inject]
		private readonly DiContainer _instantiator;

		/// <summary>
		/// Holds the single shop instance, so ShowShop and ShowShopFromdaily do not create a second
		/// one; ShopClosed must clear it before another shop can be created.
		/// </summary>
		private ShopPopup _shopPopup;

		/// <summary>
		/// Keyed by each prefab's exact runtime type, so CreatePopup&lt;T&gt; needs T to be the
		/// prefab's own class, not a base class; two prefabs of the same type make ToDictionary
		/// throw in Awake.
		/// </summary>
		private Dictionary<Type, Popup> _typedPopups;

		/// <summary>
		/// Phrases waiting to be shown one after another in the shared DialogPopup.
		/// </summary>
		private readonly Queue<Campaign.Settings.PhraseSettings> _dialogQueue = new Queue<Campaign.Settings.PhraseSettings>();
		/// <summary>
		/// Warning popups created by ShowWarningPopup; entries can go stale once their popup is
		/// closed elsewhere.
		/// </summary>
		private readonly List<GenericPopup> _warningPopups = new List<GenericPopup>();
		/// <summary>
		/// Open popups in the order they were shown; the last entry counts as the top one for
		/// escape handling. It is not readonly because OnEscapePressed replaces it with a compacted
		/// copy.
		/// </summary>
		private List<IPopup> _openedPopups = new List<IPopup>();

		private readonly PopupQueue _popupQueue = new PopupQueue();
		/// <summary>
		/// Factories run one per Update, only while nothing else is open.
		/// </summary>
		private readonly Queue<Func<Popup>> _playerMenuQueue = new Queue<Func<Popup>>();

		protected override void Awake()
		{
			base.Awake();
			// Must finish before any generic CreatePopup<T> call, because that overload reads this
			// dictionary.
			_typedPopups = _popupPrefabs.ToDictionary(prefab => prefab.GetType(), prefab => prefab);
		}

		#region interface

		public void ShowPopupOnPlayerMenu<T>() where T : Popup
		{
			// The lambda delays the creation itself until Update decides the player menu is free.
			_playerMenuQueue.Enqueue(() => CreatePopup<T>());
		}

		public void ShowPopupOnPlayerMenu<T>(Func<T> creator) where T : Popup
		{
			_playerMenuQueue.Enqueue(creator);
		}

		public void QueueRewardPopup(int hard, int soft, long xp, [CanBeNull] string moduleId = null)
		{
			// No close callback is given; the popup is built only when the queue reaches it, with
			// the values captured here.
			_popupQueue.Add(() => ShowDailyRewardPopup(hard, soft, xp, moduleId), null);
		}

		public DailyRewardPopup ShowDailyRewardPopup(int hard, int soft, long xp = 0, [CanBeNull] string moduleId = null)
		{
			var popup = CreatePopup<DailyRewardPopup>();

			popup.SetHard(hard);
			popup.SetSoft(soft);
			popup.SetExperience(xp);

			// A null or empty module id leaves the module part of the reward unset.
			if (!string.IsNullOrEmpty(moduleId))
				popup.SetModule(moduleId);

			return popup;
		}

		public void QueuePremiumModulePopup(Module module)
		{
			// The module is captured now, and the popup is built only when the queue gets to it.
			AddToQueue(() =>
			{
				var popup = CreatePopup<PremiumModulePopup>();
				popup.SetModule(module);
				return popup;
			});
		}

		public void ShowReplacePopup(string shipName, [NotNull] Action onAccept)
		{
			CreatePopup<ReplacePopup>()
				.Setup(shipName, onAccept);
		}

		public void ShowReplaceByTrialPopup(string shipName, int trialDurability, System.Action onAccept)
		{
			CreatePopup<ReplaceByTrialPopup>()
				.SetTrial(shipName, trialDurability, onAccept);
		}

		public void ShowChestInfoPopup(ChestSettings chestSettings)
		{
			CreatePopup<ChestInfoPopup>()
				.SetChestSettings(chestSettings);
		}

		public void ShowChestOpenedPopup(ChestSettings chestSettings)
		{
			CreatePopup<ChestOpenedPopup>()
				.SetChestSettings(chestSettings);
		}

		public void ShowAffectedAreasTutorialPopup()
		{
			CreatePopup<AffectedAreasTutorialPopup>();
		}

		public void ShowChest2OpenedPopup(ChestData chestData)
		{
			CreatePopup<Chest2OpenedPopup>()
				.SetChestData(chestData);
		}

		public void ShowInviteFriendsPopup()
		{
			CreatePopup<InviteFriendsPopup>();
		}

		public void ShowFfaGuide()
		{
			CreatePopup(_ffaGuide);
		}

		public void ShowVkGroupSelectPopup()
		{
			CreatePopup(_vkGroupSelectPopup);
		}

		public void ShowSocialNetworkSelectPopup()
		{
			CreatePopup(_socialNetworkSelectPopup);
		}

		public void ShowPilotsHiredPopup()
		{
			CreatePopup(_pilotsHiredPopup);
		}

		public void ShowBundlePurchasePopup(BundlePurchaseReward bundlePurchaseReward)
		{
			CreatePopup<BundlePurchasePopup>()
				.SetBundlePurchaseReward(bundlePurchaseReward);
		}

		public void ShowOkPopup(string title, string message, string buttonText = "OK", Action callback = null)
		{
			var popup = CreatePopup(m_okPopupPrefab);
			// An empty title is passed through as is; the message and button text are always run
			// through the localizer.
			popup.title = (title != "") ? _localizer.Convert(title) : title;
			popup.message = _localizer.Convert(message);
			popup.buttonText = _localizer.Convert(buttonText);
			popup.callback = callback;
		}

		public void ShowUpdateRequiredPopup()
		{
			CreatePopup<UpdateRequiredPopup>();
		}

		public void CloseAllOpenedPopups()
		{
			// Walks only the direct children of this manager's own transform; popups parented
			// elsewhere are not reached.
			foreach (Transform popupTransform in transform)
			{
				if (alwaysActivePopups.Contains(popupTransform.gameObject.name))//Don't disable popup indicators
				{
					continue;
				}

				// Children without a Popup component are ignored.
				var popup = popupTransform.GetComponent<Popup>();
				if (popup != null)
				{
					popup.Close();
				}
			}
		}

		public void ShowWarningPopup(string title, string message, string buttonText = "OK", Action callback = null)
		{
			//Хак, чтобы если попап закрывается и тут же появляется новый с тем же текстом, то со старого убирался коллбэк
			var previous = _warningPopups.FirstOrDefault(t => t == null || t.title == title);
			if (previous != null)
				previous.Close();
			_warningPopups.Remove(previous);

			var popup = CreatePopup(m_okPopupPrefab);
			// Escape is disabled, so a warning can only be dismissed with its button.
			popup.CloseOnEscapePressed = false;
			popup.title = _localizer.Convert(title);
			popup.message = _localizer.Convert(message);
			popup.buttonText = _localizer.Convert(buttonText);
			popup.callback = callback;

			_warningPopups.Add(popup);
		}

		public void ShowErrorPopup(string title, string message, string buttonText = "%OK%", Action onClose = null)
		{
			// Error popups go on their own canvas instead of the normal one.
			var popup = CreatePopup(_errorPopup, _errorCanvas);
			popup.Init(title, message, buttonText, onClose);
		}

		public LoginConflictPopup ShowLoginConflictPopup(AuthResult authResult)
		{
			var popup = CreatePopup<LoginConflictPopup>();

			popup.SetAuthResult(authResult);
			// Escape is disabled, so the conflict has to be resolved through the popup's own
			// controls.
			popup.CloseOnEscapePressed = false;

			return popup;
		}

		public YesNoPopup ShowLoginConfirmPopup(PlayerInfo playerInfo, Action yesCallback = null, Action noCallback = null, bool backButtonMeansNo = true, bool closeMeansNo = true)
		{
			var popup = CreatePopup(_loginConfirmPopup);
			var playerPanel = popup.GetComponent<PlayerInfoPanel>();

			playerPanel.SetPlayerInfo(playerInfo);
			playerPanel.SetDescription(_localizer.Convert("%LOGIN_CONFLICT_CONFIRM%"));

			popup.SetCallbacks(yesCallback, noCallback);
			// Both answers close the popup; whether back and close count as "no" is up to the
			// caller, and by default both do.
			popup.CloseOnYes = true;
			popup.CloseOnNo = true;
			popup.BackButtonMeansNo = backButtonMeansNo;
			popup.CloseMeansNo = closeMeansNo;

			return popup;
		}

		public YesNoPopup ShowYesNoPopup(string title, string message, string yesText = "YES", string noText = "NO", Action yesCallback = null, Action noCallback = null, bool backButtonMeansNo = false, bool closeMeansNo = false)
		{
			var popup = CreatePopup(m_yesNoPopup);
			popup.SetTexts(title, message, yesText, noText);
			popup.SetCallbacks(yesCallback, noCallback);
			popup.BackButtonMeansNo = backButtonMeansNo;
			popup.CloseMeansNo = closeMeansNo;

			return popup;
		}

		public void ShowConfirmationDialog(string message, System.Action okCallback, System.Action cancelCallback = null)
		{
			// Module UI is disabled while the confirmation is shown; each of the two wrapped
			// callbacks turns it back on before calling the caller's callback.
			if (ModuleUIHandler.Instance != null)
				ModuleUIHandler.Instance.enabled = false;

			var popup = CreatePopup<ConfirmationPopup>();

			popup.SetTexts(message, "%OK%", "%CANCEL%");
			popup.SetCallbacks(
				() =>
				{
					if (ModuleUIHandler.Instance != null)
						ModuleUIHandler.Instance.enabled = true;

					okCallback?.Invoke();
				},
				() =>
				{
					if (ModuleUIHandler.Instance != null)
						ModuleUIHandler.Instance.enabled = true;

					cancelCallback?.Invoke();
				}
			);
		}

		public void ShowBuySlotAndKeepCoordinatesPopup(GalacticCoordinatesData coordinatesData, Action<Price> onPurchase)
		{
			CreatePopup<BuySlotAndKeepCoordinatesPopup>()
				.Setup(coordinatesData, onPurchase);
		}

		public void ShowGalaxyCoordinatesSlotPurchasePopup()
		{
			CreatePopup<BuySlotAndKeepCoordinatesPopup>();
		}

		public void ShowRefillEnergyPopup()
		{
			CreatePopup<RefillEnergyPopup>();
		}

		public void ShowRateGamePopup(Action yesCallback = null, Action noCallback = null)
		{
			CreatePopup(m_rateGamePrefab)
				.SetCallbacks(yesCallback, noCallback);
		}
		
		public void ShowSpecialOfferPopup(global::SpecialOffers.SpecialOffer specialOffer, Action yesCallback = null, Action noCallback = null)
		{
			var popup = CreatePopup<SpecialOfferPopup>();

			popup.SetSpecialOffer(specialOffer);
			popup.SetCallbacks(yesCallback, noCallback);
			// Closing the offer counts as declining it, so noCallback runs.
			popup.CloseMeansNo = true;
		}
		
		public void ShowSpecialOfferListPopup()
		{
			CreatePopup<SpecialOfferListPopup>();
		}
		
		public void ShowReferredShipPopup(string shipId, Action yesCallback = null, Action noCallback = null)
		{
			var popup = CreatePopup<ReferredShipPopup>();
			popup.SetShip(shipId);
			popup.SetCallbacks(yesCallback, noCallback);
		}
		
		public void ShowReferredShipInfoPopup(string shipId, Transform shipWaypoint)
		{
			var popup = CreatePopup<ReferredShipInfoPopup>();
			popup.SetShip(shipId, shipWaypoint);
		}
		
		public void ShowLoadPopup()
		{
			// The loading popup is one persistent instance that is shown and hidden, never
			// instantiated.
			m_loadingPopup.Show();
		}

		public void ShowCancelableLoadPopup(Action onCancel)
		{
			m_loadingPopup.ShowCancelable(onCancel);
		}

		public void HideLoadPopup()
		{
			// A missing loading popup reference makes hiding a no-op.
			if (m_loadingPopup == null)
			{
				return;
			}
			m_loadingPopup.Hide();
		}

		public void ShopClosed()
		{
			// Clears the shop reference so that the next ShowShop creates a new shop.
			_shopPopup = null;
		}

		public void ShowShop()
		{
			if (_shopPopup == null)
				_shopPopup = CreatePopup<ShopPopup>();
		}

		public void ShowShopFromdaily()
		{
			if (_shopPopup == null)
			{
				_shopPopup = CreatePopup<ShopPopup>();
				// FlagScroll is set only when the shop is newly created here; the highlight event
				// is sent even if the shop was already open.
				_shopPopup.FlagScroll = true;
			}
			EventManager.Send(new HighlightFreePurchase());
		}

		internal void ShowNotEnoughHard(Action goToShopCallback = null)
		{
			CreatePopup<NotEnoughHardPopup>()
				.SetShopCallback(goToShopCallback);
		}

		internal void ShowNotEnoughSoft(Price price, Action<Price> onAccept)
		{
			CreatePopup<NotEnoughSoftPopup>()
				.Init(price, onAccept);
		}

		internal void ShowNotEnoughSoft(long softAmount, long hardAmount, Action onAccept)
		{
			CreatePopup<NotEnoughSoftPopup>()
				.Init(softAmount, hardAmount, onAccept);
		}
		public void ShowSimpleModuleInfo(Module module, bool showUpgradeButton = false)
		{
			var popup = CreatePopup<ModuleInfoPopup>();
			popup.SetModule(module);
			popup.SetActiveStateOfBuyButton(false);
			popup.SetActiveStateOfUpgradeButton(showUpgradeButton);
		}

		public void ShowModuleInfo(Module module)
		{
			var popup = CreatePopup<ModuleInfoPopup>();
			popup.SetModule(module);
			popup.SetActiveStateOfBuyButton(true);
		}

		public void ShowModuleUpgrades(Module module)
		{
			CreatePopup<ModuleUpgradesPopup>()
				.SetModule(module);
		}
		
		public MessagePopup ShowMessage(string message, string title = null, bool tweenMessage = true)
		{
			MessagePopup popup = CreatePopup<MessagePopup>();
			popup.Show(message, title, tweenMessage);
			return popup;
		}

		/// <summary>
		/// Показывает попап с текстом из локализации
		/// </summary>
		/// <param name="messageId">Id текста в локализации</param>
		/// <param name="titleId">Заголовок попапа</param>
		/// <param name="tweenMessage">Анимированное отображение текста</param>
		public void ShowLocalizedMessage(string messageId, string titleId = null, bool tweenMessage = true)
		{
			CreatePopup<MessagePopup>()
				.ShowLocalized(messageId, titleId, tweenMessage);
		}
		
		public TutorialDialogPopup ShowTutorialDialog(Campaign.Settings.PhraseSettings phrase)
		{
			// Tutorial dialogs are parented to the tutorial manager's container, not the normal
			// canvas.
			var popup = CreatePopup<TutorialDialogPopup>(_tutorialManager.PopupContainer);
			popup.Show(phrase);
			return popup;
		}

		public void ShowDialogs(IEnumerable<Campaign.Settings.PhraseSettings> phrases)
		{
			foreach (var phrase in phrases)
				_dialogQueue.Enqueue(phrase);

			// No popup is passed, so each call creates a new DialogPopup whenever the queue is not
			// empty; the first phrase is shown with instant set to false.
			NextDialog(false);
		}

		public void ShowNeedToRepairPopup()
		{
			CreatePopup<NeedToRepairPopup>();
		}

		public void ShowCampaignGuidePopupB()
		{
			CreatePopup(_campaignGuideB);
		}

		public void ShowCampaignGuidePopupC()
		{
			CreatePopup(_campaignGuideC);
		}

		public void ShowSalePopup(SaleSettings sale)
		{
			switch (sale.Type)
			{
				case SaleType.Sale:
					CreatePopup(_salePopup);
					break;
				case SaleType.Antisale:
					CreatePopup(_antisalePopup);
					break;
				default:
					// Sale types other than Sale and Antisale throw.
					throw new ArgumentOutOfRangeException();
			}
		}

		public HardCurrencyGainPopup ShowHardGainPopup(long amount, bool tutorial = false)
		{
			// A zero amount shows nothing and returns null, so callers must handle null; nonzero
			// amounts, including negative ones, create the popup.
			if (amount == 0L)
				return null;

			// A null parent makes CreatePopup fall back to the normal canvas.
			var parent = tutorial ? _tutorialManager.ResourcesContainer : null;
			return CreatePopup<HardCurrencyGainPopup>(parent).Setup(amount);
		}

		public SoftCurrencyGainPopup ShowSoftGainPopup(long amount, bool tutorial = false)
		{
			if (amount == 0L)
				return null;

			var parent = tutorial ? _tutorialManager.ResourcesContainer : null;
			return CreatePopup<SoftCurrencyGainPopup>(parent).Setup(amount);
		}

		public void ShowDailyActivitiesPopup()
		{
			// Goes straight to the container, skipping the null-prefab check and the type
			// dictionary in CreatePopup.
			_instantiator.Instantiate(_dailyActivitiesPopup, _normalCanvas);
		}

		public ClassBattleDefeatPopup ShowClassBattleDefeatPopup(BattleEndContext context)
		{
			return CreatePopup<ClassBattleDefeatPopup>().Setup(context);
		}

		public ClassBattleVictoryPopup ShowClassBattleVictoryPopup(List<GameResource> reward, BattleEndContext context)
		{
			return CreatePopup<ClassBattleVictoryPopup>().Setup(context, reward);
		}

		#endregion

		/// <summary>
		/// Shows the next queued phrase and does nothing if the queue is empty. A new popup
		/// subscribes OnDialogClicked once; later phrases reuse the same popup and are shown
		/// instantly.
		/// </summary>
		private void NextDialog(bool instant, DialogPopup popup = null)
		{
			if (_dialogQueue.Count == 0)
				return;
			var phrase = _dialogQueue.Dequeue();
			if (popup == null)
			{
				popup = CreatePopup<DialogPopup>();
				popup.Clicked += OnDialogClicked;
			}
			popup.Show(phrase, instant);
		}

		/// <summary>
		/// Each click advances to the next phrase in the same popup. After the last phrase the
		/// popup closes and DialogQueueIsEnded fires.
		/// </summary>
		private void OnDialogClicked(DialogPopup popup)
		{
			if (_dialogQueue.Count > 0)
			{
				NextDialog(true, popup);
				return;
			}
			popup.Close(false);
			DialogQueueIsEnded();
		}

		#region EscapeKey
		
		/// <summary>
		/// The loading popup takes priority over all others. Otherwise the most recently shown
		/// popup gets the key, and null entries are filtered out before retrying. Returns false
		/// only when nothing is open, so other escape handlers can act.
		/// </summary>
		public bool OnEscapePressed()
		{
			if (m_loadingPopup.IsOpened)
			{
				m_loadingPopup.OnEscapePressed();
				return true;
			}

			while (_openedPopups.Count > 0)
			{
				var last = _openedPopups.LastOrDefault();
				if (last == null)
				{
					_openedPopups = _openedPopups.Where(x => x != null).ToList();
					continue;
				}
				last.OnEscapePressed();

				return true;
			}

			return false;
		}

		#endregion

		#region Single popup methods

		/// <summary>
		/// No duplicate check: a popup reported twice is listed twice, and OnPopupClosed removes
		/// only one occurrence.
		/// </summary>
		public void OnPopupShown(IPopup popup)
		{
			_openedPopups.Add(popup);
			PopupShown(popup);
		}

		public void OnPopupClosed(IPopup popup)
		{
			if (popup == null)
				return;
			_openedPopups.Remove(popup);
			PopupClosed(popup);
		}

		public bool IsAnyPopupOpened()
		{
			return _openedPopups.Count > 0;
		}

		public bool IsAnyPopupOpened(Func<IPopup, bool> predicate)
		{
			return _openedPopups.Any(predicate);
		}

		public bool IsAnyPopupOpenedExceptTimeout()
		{
			// TimeoutPopup and TimeoutMessagePopup instances are ignored, so these short notices
			// do not count as blocking popups.
			return IsAnyPopupOpened(popup => !(popup is TimeoutPopup) && !(popup is TimeoutMessagePopup));
		}

		public IPopup GetFirstOrDefault(Func<IPopup, bool> predicate)
		{
			return _openedPopups.FirstOrDefault(predicate);
		}

		public void ShowTryShipPopup(string shipTrialId)
		{
			CreatePopup<TryShipPopup>()
				.SetTrialSettings(shipTrialId);
		}
		
		public void ShowBuyTrialShipPopup(string shipTrialId, System.Action cancelCallback = null)
		{
			var popup = CreatePopup<BuyTrialShipPopup>();
			
			popup.SetTrialSettings(shipTrialId);
			popup.SetCancelCallback(cancelCallback);
		}

		public void ShowClaimWinStreakRewardPopup(Slot slot)
		{
			CreatePopup<ClaimWinStreakPopup>()
				.Init(slot);
		}

		public void ShowShipBuildPopup(int index, Action<int> callback)
		{
			var popup = CreatePopup<ShipBuildPopup>();
			popup.SetBuildIndex(index);
			popup.SetClearCallback(callback);
		}

		public NewGalaxyPopup ShowNewGalaxyPopup(GalacticCoordinatesSettings settings)
		{
			return CreatePopup<NewGalaxyPopup>().Setup(settings);
		}

		public ScanCoordinatesPopup ShowScanCoordinatesPopup(GalacticCoordinatesData data, CanvasGroup parentCanvasGroup)
		{
			var popup = CreatePopup<ScanCoordinatesPopup>();

			popup.SetGalacticCoordinates(data);
			popup.SetParentCanvasGroup(parentCanvasGroup);

			return popup;
		}

		public BlueprintUnlockPopup ShowBlueprintUnlockedPopup(Blueprint blueprint)
		{
			var popup = CreatePopup<BlueprintUnlockPopup>();
			popup.SetBlueprint(blueprint);
			return popup;
		}

		public LevelUpPopup ShowLevelUpPopup(long level)
		{
			var popup = CreatePopup<LevelUpPopup>();
			popup.SetLevel(level);
			return popup;
		}

		public LeagueUp ShowLeagueUpPopup(LeagueSettings newLeague)
		{
			var popup = CreatePopup<LeagueUp>();
			popup.EnterLeague(newLeague);
			return popup;
		}

		public BoosterSelectionPopup ShowBoosterSelectionPopup(BoosterType boosterType, Module module,
			Data.Modules.ModuleParameterType moduleParameterType)
		{
			var popup = CreatePopup<BoosterSelectionPopup>();
			popup.ConfigureForModule(boosterType, module, moduleParameterType);

			return popup;
		}

		public TimeoutMessagePopup ShowTimeoutMessage(string message, float time = 2)
		{
			return CreatePopup<TimeoutMessagePopup>().Setup(message, time);
		}

		public void AddLevelUpPopupsToQueue(BattleStats stats)
		{
			AddLevelUpPopupsToQueue(stats.ExperienceGained, stats.OldPlayerExperience, stats.OldPlayerLevel);
		}

		public void AddLevelUpPopupsToQueue(long experienceGained, long oldPlayerExperience, int oldPlayerLevel)
		{
			// oldPlayerExperience is progress within the current level, and each level's
			// requirement is subtracted as it is passed. Example: level 3 with 50 xp gaining 300,
			// and requirements of 100 for level 4, 200 for level 5 and 300 for level 6: 350 passes
			// 4 with 250 left, passes 5 with 50 left, then stops, giving [4, 5]. The loop relies
			// on requirements being positive.
			var newExp = oldPlayerExperience + experienceGained;
			var newLevel = oldPlayerLevel;
			var xpRequirement = _settings.GetXPRequirementForLevel(newLevel + 1);

			var levels = new List<long>();
			while (newExp >= xpRequirement)
			{
				newLevel++;

				levels.Add(newLevel);

				newExp -= xpRequirement;
				xpRequirement = _settings.GetXPRequirementForLevel(newLevel + 1);
			}

			if (levels.Count > 0)
				AddLevelUpPopupsToQueue(levels.ToArray());
		}

		public void AddLevelUpPopupsToQueue(params long[] levels)
		{
			foreach (var level in levels)
			{
				// Each level queues its level-up popup, followed by one unlock popup for every
				// purchasable blueprint whose required level equals it.
				_popupQueue.Add(() => ShowLevelUpPopup(level), null);

				foreach (var bp in _blueprintDatabase.VisibleForPurchaseBlueprints.Where(a => a.requiredLevel == level))
				{
					_popupQueue.Add(() => ShowBlueprintUnlockedPopup(bp), null);
					Achievements.Instance.SetSeenShip(0);
				}
			}
		}

		public void ShowGalaxyCoordinatesPopup()
		{
			CreatePopup<GalaxyCoordinatesPopup>();
		}

		public void ShowRetentionPopup(long wins, long losses, long soft)
		{
			CreatePopup<RetentionPopup>().Init(wins, losses, soft);
		}

		public bool ClosePopup<T>() where T : Popup
		{
			// Closes only the first active instance found and reports whether there was one.
			var popup = FindObjectOfType<T>();

			if (popup == null)
				return false;

			popup.Close();
			return true;
		}

		public bool CloseAllPopups<T>() where T : Popup
		{
			T[] popups = FindObjectsOfType<T>();

			if (popups.Length == 0)
				return false;

			foreach (var popup in popups)
			{
				// Skips entries that became null before their turn.
				if (popup != null)
				{
					popup.Close();
				}
			}

			return true;
		}

		public T CreatePopup<T>(T prefab, Transform parent = null) where T : Popup
		{
			// A null prefab gives null instead of an exception. Instantiating through the
			// container fills the popup's [Inject] fields.
			if (prefab == null)
				return null;
			if (parent == null)
				parent = _normalCanvas;

			return _instantiator.Instantiate(prefab, parent);
		}

		public T CreatePopup<T>(Transform parent = null) where T : Popup
		{
			// An unregistered T throws KeyNotFoundException; a registered prefab that is not a T
			// becomes null through the as cast and is returned as null.
			var prefab = _typedPopups[typeof(T)] as T;

			return CreatePopup(prefab, parent);
		}

		public void ShowShipBuildsTutorialPopup()
		{
			CreatePopup<ShipBuildsTutorialPopup>();
		}

		/// <summary>
		/// onClose is handed to the PopupQueue together with the factory.
		/// </summary>
		public void AddToQueue<T>(Func<T> func, Action onClose = null) where T : Popup
		{
			_popupQueue.Add(func, onClose);
		}

		public void AddQueueFinishCallback(Action callback)
		{
			_popupQueue.AddFinishCallback(callback);
		}

		public GalaxyInfoPopup ShowGalaxyInfoPopup(GalacticCoordinatesSettings settings)
		{
			var popup = CreatePopup<GalaxyInfoPopup>();
			popup.SetSettings(settings);
			return popup;
		}

		public void ShowPendingCoordinatesPopup(GalacticCoordinatesData data)
		{
			CreatePopup<PendingCoordinatesPopup>()
				.SetGalacticCoordinatesData(data);
		}

		public void ShowConfirmSellSchemePopup(SchemeData data)
		{
			CreatePopup<ConfirmSellSchemePopup>()
				.Setup(data);
		}

		public IEnumerator WaitForPopupOpen<T>() where T : IPopup
		{
			var step = new WaitForPopupOpen<T>();
			// The step is injected before it is yielded, so its dependencies are set when the
			// coroutine runner uses it.
			_instantiator.Inject(step);
			yield return step;
		}

		public IEnumerator WaitForPopupHide<T>() where T : IPopup
		{
			var step = new WaitForPopupHide<T>();
			_instantiator.Inject(step);
			yield return step;
		}

		#endregion

		private void Update()
		{
			// A queued player-menu popup runs only when nothing is open, the doors are open and
			// the player menu scene is active. At most one runs per frame, and the popup it opens
			// holds back the rest until it closes.
			if (_playerMenuQueue.Count > 0 && !IsAnyPopupOpened()
				&& BehaviourSingleton<Doors>.Instance.IsOpen && SceneUtils.IsPlayerMenu())
				_playerMenuQueue.Dequeue()();
		}

	}
}
