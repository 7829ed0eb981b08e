/*
 * Sends analytics events to every BaseTracker found among this object's children, and sets user
 * properties on those trackers after login and after ships load. An event's attributes go into one
 * shared dictionary, _reqDict. Each send clears it first and then passes it to every tracker. To
 * build an event in steps, call PrepareEvent, then the AddEventAttribute overloads, then
 * FlushPreparedEvent, or use the nested EventBuilder. Tutorial methods do nothing once
 * FirstTimeFlow reports completion; otherwise they pick an event from the current FlowState and
 * send it both as a normal event and as a tutorial event. Some events are sent only once, with a
 * PlayerPrefs flag recording each.
 */
using System.Collections.Generic;
using Extensions;
using Data.Purchases;
using UI.TechTree;
using UnityEngine;
using Zenject;

public class TrackerManager : BehaviourSingleton<TrackerManager>
{
	[Inject]
	private readonly Data.PlayerData _playerData;

	[Inject]
	private readonly Shipyard _shipyard;

	/// <summary>
	/// Filled once in Start; every send walks this list in that order.
	/// </summary>
	private readonly List<BaseTracker> _trackers = new List<BaseTracker>();

	/// <summary>
	/// Shared attribute buffer reused by every event. Trackers receive this same instance, so its
	/// contents last only until the next send or PrepareEvent clears it.
	/// </summary>
	private readonly Dictionary<string, TrackValue> _reqDict = new Dictionary<string, TrackValue>();
	/// <summary>
	/// Levels that earn a milestone event in addition to TE_LevelUp. A level not listed here, such
	/// as 13, gets only the generic event.
	/// </summary>
	private readonly Dictionary<int, TrackEventName> _levelEvents = new Dictionary<int, TrackEventName>
	{
		{6, TrackEventName.TE_LevelUp_6},
		{9, TrackEventName.TE_LevelUp_9},
		{12, TrackEventName.TE_LevelUp_12},
		{14, TrackEventName.TE_LevelUp_14},
		{16, TrackEventName.TE_LevelUp_16},
		{25, TrackEventName.TE_LevelUp_25},
		{30, TrackEventName.TE_LevelUp_30},
		{35, TrackEventName.TE_LevelUp_35},
		{40, TrackEventName.TE_LevelUp_40},
		{45, TrackEventName.TE_LevelUp_45},
		{50, TrackEventName.TE_LevelUp_50},
		{52, TrackEventName.TE_LevelUp_52},
	};

	/// <summary>
	/// Event waiting for FlushPreparedEvent; TE_TERMINATOR means nothing is pending.
	/// </summary>
	private TrackEventName _preparedEvent;
	/// <summary>
	/// Counts tutorial slot fills that got past the guards in SendTutorialSlotFilled. The Slot1Fill
	/// and Slot6Fill checks read it before it is incremented.
	/// </summary>
	private int _slotFilledCount;

	/// <summary>
	/// Keys for the user-property dictionary set in OnLoginCompleted.
	/// </summary>
	public const string LevelKey = "level";
	public const string BalanceCreditsKey = "balance_credits";
	public const string BalanceCelestiumKey = "balance_celestium";

	/// <summary>
	/// Value recorded in place of a null or empty string attribute.
	/// </summary>
	public const string None = "NONE";

	private void Start()
	{

		// Each tracker is initialised before it is added, and the list must be filled before the
		// first-launch and game-start events below are sent.
		foreach (BaseTracker tracker in GetComponentsInChildren<BaseTracker>())
		{
			tracker.Init();
            _trackers.Add(tracker);
		}
        
        // Because of the PlayerPrefs flag this goes out only on the first launch, while
        // TE_GameStart goes out on every launch.
        SendEventUnique(TrackEventName.TE_FirstLaunch);
        SendEvent(TrackEventName.TE_GameStart);

        // Subscriptions come after the tracker list is filled, so callbacks always find the
        // trackers in place.
        _playerData.PlayerLevelChanged += OnPlayerLevelChanged;

		EventManager.Attach<TechUnlockRequest>(OnTechUnlockRequested);
		EventManager.Attach<LoginCompleted>(OnLoginCompleted);
		EventManager.Attach<ShipsLoadedEvent>(OnShipsLoaded);
	}

	private void OnDestroy()
	{
		// Undoes every subscription made in Start.
		_playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
		EventManager.Detach<TechUnlockRequest>(OnTechUnlockRequested);
		EventManager.Detach<LoginCompleted>(OnLoginCompleted);
		EventManager.Detach<ShipsLoadedEvent>(OnShipsLoaded);
	}

	/// <summary>
	/// Returns true only the first time an event id is seen. The key is "event_" followed by the
	/// enum name, e.g. event_TE_FirstLaunch. The flag is written before the caller sends, so a
	/// second call returns false.
	/// </summary>
	private bool TryMarkEventAsSent(TrackEventName eventId)
	{
		string key = $"{"event_"}{eventId}";
		if (PlayerPrefs.HasKey(key))
		{
			return false;
		}

		PlayerPrefs.SetInt(key, 1);
		return true;
	}

	private void OnPlayerLevelChanged()
	{
		// Every level change sends TE_LevelUp; reaching a listed level, e.g. 12, also sends
		// TE_LevelUp_12.
		SendEvent(TrackEventName.TE_LevelUp);

		if (_levelEvents.TryGetValue(_playerData.PlayerLevel, out TrackEventName eventName))
		{
			SendEvent(eventName);
		}
	}

	private void OnTechUnlockRequested(TechUnlockRequest e)
	{
		// Passes the module's object name to the tutorial check, which reacts to only one module.
		SendTutorialBuyModuleButton(e.Module.name);
	}

	private void ProcessEvent(TrackEventName eventId)
	{
		// Every tracker receives the same dictionary instance.
		foreach (BaseTracker tracker in _trackers)
			tracker.SendEvent(eventId, _reqDict);
	}

	private void ProcessTutorialEvent(TrackEventName eventId)
	{
		foreach (BaseTracker tracker in _trackers)
			tracker.SendTutorialEvent(eventId);
	}

	/// <summary>
	/// Clears attributes, so tutorial events never carry any. Each tracker gets the event through
	/// both SendEvent and SendTutorialEvent.
	/// </summary>
	private void DefaultTutorialEvent(TrackEventName eventId)
	{
		_reqDict.Clear();
		ProcessEvent(eventId);
		ProcessTutorialEvent(eventId);
	}

	private void DefaultSendEvent(TrackEventName eventId)
	{
		ProcessEvent(eventId);
	}

	/// <summary>
	/// Clearing first drops any attributes left by an earlier event.
	/// </summary>
	public void SendEvent(TrackEventName eventId)
	{
		_reqDict.Clear();
		DefaultSendEvent(eventId);
	}

	public void SendEventUnique(TrackEventName eventId)
	{
		if (TryMarkEventAsSent(eventId))
		{
			SendEvent(eventId);
		}
	}

	/// <summary>
	/// The event is marked as sent before it is sent, so the attribute goes out only on the first
	/// call.
	/// </summary>
	public void SendEventUnique(TrackEventName eventId, string paramName, string paramValue)
	{
		if (TryMarkEventAsSent(eventId))
		{
			SendEvent(eventId, paramName, paramValue);
		}
	}

	public void SendTutorialEvent(TrackEventName eventId)
	{
		// The same completion guard opens every tutorial method.
		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		_reqDict.Clear();
		DefaultTutorialEvent(eventId);
	}

	public void SendTutorialBattleEnd()
	{
		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		// A state without a listed case sends nothing.
		switch (FirstTimeFlow.Instance.GetCurrentState())
		{
			case FlowState.Battle1:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Battle1End);
				break;
			case FlowState.Battle2:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Battle2End);
				break;
			case FlowState.Battle3:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Battle3End);
				break;
		}
	}

	public void SendTutorialShipShopButton()
	{
		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		switch (FirstTimeFlow.Instance.GetCurrentState())
		{
			case FlowState.Buy1:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_ShipShop1Button);
				break;
			case FlowState.Buy2:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_ShipShop2Button);
				break;
		}
	}

	public void SendTutorialBattleShow()
	{
		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		switch (FirstTimeFlow.Instance.GetCurrentState())
		{
			case FlowState.Battle1:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Battle1Show);
				break;
			case FlowState.Battle2:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Battle2Show);
				break;
			case FlowState.Battle3:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Battle3Show);
				break;
		}
	}

	/// <summary>
	/// The count rises on every call that passes the two guards, whatever x and y are; only
	/// specific cells send events. Example: after five counted fills, a fill at (1,4) sees a count
	/// of 5 and sends Slot6Fill. The count then becomes 6, so a later fill at (0,1) sends nothing.
	/// </summary>
	public void SendTutorialSlotFilled(int x, int y)
	{
		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		// Fills during Build3 are neither reported nor counted.
		if (FirstTimeFlow.Instance.GetCurrentState() == FlowState.Build3)
			return;

		switch (x)
		{
			case 0:
				if (y == 1) SendTutorial5To7SlotFilled();
				break;
			case 1:
				switch (y)
				{
					case 2:
						// Cell (1,2) depends on the flow state. In Build1 it is treated like a
						// first fill; in Build2 it reports a gun replacement whatever the count.
						switch (FirstTimeFlow.Instance.GetCurrentState())
						{
							case FlowState.Build1:
								SendTutorial1To2SlotFilled();
								break;
							case FlowState.Build2:
								DefaultTutorialEvent(TrackEventName.TE_Tutorial_SlotGunReplace);
								break;
						}
						break;
					case 3:
						SendTutorial1To2SlotFilled();
						break;
					case 4:
						SendTutorial5To7SlotFilled();
						break;
				}

				break;
			case 2:
				if (y == 1)
					SendTutorial5To7SlotFilled();

				break;
		}

		_slotFilledCount++;
	}

	private void SendTutorial1To2SlotFilled()
	{
		// Only the first counted fill sends Slot1Fill.
		if (_slotFilledCount != 0) return;
		DefaultTutorialEvent(TrackEventName.TE_Tutorial_Slot1Fill);
	}

	private void SendTutorial5To7SlotFilled()
	{
		// Fires only when exactly five fills were counted before this one, i.e. on the sixth.
		if (_slotFilledCount == 5)
			DefaultTutorialEvent(TrackEventName.TE_Tutorial_Slot6Fill);
	}

	public void SendTutorialBattleButton()
	{
		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		switch (FirstTimeFlow.Instance.GetCurrentState())
		{
			case FlowState.Battle1:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Battle1Button);
				break;
			case FlowState.Battle2:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Battle2Button);
				break;
			case FlowState.Battle3:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Battle3Button);
				break;
		}
	}

	public void SendBuildShipButton(string ship)
	{
		// Sent every time, before the tutorial guard, with the ship name as the Ship attribute.
		SendEvent(TrackEventName. TE_ConstructOpen, "Ship", ship);

		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		switch (FirstTimeFlow.Instance.GetCurrentState())
		{
			case FlowState.Build1:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_BuildShip1Button);
				break;
			case FlowState.Build2:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_BuildShip2Button);
				break;
			case FlowState.Build3:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_BuildShip3Button);
				break;
		}
	}

	public void SendTutorialBuyShipPressed()
	{
		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		switch (FirstTimeFlow.Instance.GetCurrentState())
		{
			case FlowState.Buy1:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_BuyShip1Button);
				break;
			case FlowState.Buy2:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_BuyShip2Button);
				break;
		}
	}

	public void SendTutorialTechTreeButtonPressed(string moduleName)
	{
		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		// Exact, case-sensitive string match; other modules are not reported.
		if (moduleName == "Ballistic1x2")
			DefaultTutorialEvent(TrackEventName.TE_Tutorial_ScienceTreeModuleTap);
	}

	public void SendTutorialBuyModuleButton(string moduleName)
	{
		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		if (moduleName == "Ballistic1x2")
			DefaultTutorialEvent(TrackEventName.TE_Tutorial_BuyModule1Button);
	}

	public void SendTutorialModuleBuyShow(string moduleName)
	{
		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		// Needs both this module name and the Build3 state.
		if (moduleName == "Ballistic1x1" && FirstTimeFlow.Instance.GetCurrentState() == FlowState.Build3)
			DefaultTutorialEvent(TrackEventName.TE_Tutorial_ModuleInfoShow);
	}

	public void SendTutorialDialogAppeared(string dialogId, int partIndex = 0)
	{
		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		// Only the listed dialog ids, matched exactly, produce an event, each mapped to a fixed
		// event name.
		switch (dialogId)
		{
			case "%TUTORIAL_3%":
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Dialog4Appeared);
				break;
			case "%TUTORIAL_9%":
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Dialog11Appeared);
				break;
			case "%TUTORIAL_11%":
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Dialog13Appeared);
                break;
			case "%TUTORIAL_13%":
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Dialog15Appeared);
                break;
			case "%TUTORIAL_19%":
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Dialog22Appeared);
                break;
			case "%TUTORIAL_21%":
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Dialog24Appeared);
                break;
		}
	}

	public void SendTutorialDialogEnter(string dialogId, int partIndex)
	{
		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		if (dialogId == "%TUTORIAL_1%")
			DefaultTutorialEvent(TrackEventName.TE_Tutorial_Dialog2Enter);
	}

	public void SendBuildConfirmationEvent(string ship)
	{
        // Sent every time, before the tutorial guard, like the construct-open event.
        SendEvent(TrackEventName.TE_ConstructSave, "Ship", ship);

		if (FirstTimeFlow.Instance.IsCompleted())
			return;

		switch (FirstTimeFlow.Instance.GetCurrentState())
		{
			case FlowState.Build1:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Confirmation1Button);
				break;
			case FlowState.Build2:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Confirmation2Button);
				break;
			case FlowState.Build3:
				DefaultTutorialEvent(TrackEventName.TE_Tutorial_Confirmation3Button);
				break;
		}
	}

	public void SendBuyShipEvent(string shipName, Price price)
	{
		// Four attributes (Ship, CreditsCost, CelestiumCost and CurrentLevel) go into the shared
		// buffer and are sent together by FlushPreparedEvent.
		PrepareEvent(TrackEventName.TE_BuyShip);
		AddEventAttribute("Ship", shipName);
		AddEventAttribute("CreditsCost", (float) price.Soft);
		AddEventAttribute("CelestiumCost", (float) price.Hard);
		AddCurrentLevel();
		FlushPreparedEvent();
	}

	public void SendEvent(TrackEventName eventId, string attr_name, int value)
	{
		// Clearing first means the event carries exactly this one attribute.
		_reqDict.Clear();
		AddEventAttribute(attr_name, value);
		DefaultSendEvent(eventId);
	}

	public void SendEvent(TrackEventName eventId, string attr_name, string value)
	{
		_reqDict.Clear();
		AddEventAttribute(attr_name, value);
		DefaultSendEvent(eventId);
	}

	/// <summary>
	/// Starts a multi-step event; attributes added after this call are sent by FlushPreparedEvent.
	/// </summary>
	public void PrepareEvent(TrackEventName eventId)
	{
		_reqDict.Clear();
		_preparedEvent = eventId;
	}

	public void AddEventAttribute(string eventName, int value)
	{
		// Dictionary.Add throws ArgumentException if the name was already added since the last
		// clear, so each attribute name can appear only once per event.
		_reqDict.Add(eventName, new TrackValue(value));
	}

	public void AddEventAttribute(string eventName, float value)
	{
		_reqDict.Add(eventName, new TrackValue(value));
	}

	public void AddEventAttribute(string eventName, string value)
	{
		if (value.IsNullOrEmpty())
			value = None;

		_reqDict.Add(eventName, new TrackValue(value));
	}

	public void AddCurrentLevel(int level)
	{
		AddEventAttribute("CurrentLevel", level);
	}

	public void AddCurrentLevel()
	{
		// Uses the player's level at the time of the call.
		AddCurrentLevel(_playerData.PlayerLevel);
	}

	/// <summary>
	/// Sends the pending event with whatever the buffer holds, then marks nothing as pending, so a
	/// second flush sends nothing. It does not clear the buffer; the next PrepareEvent or send does
	/// that.
	/// </summary>
	public void FlushPreparedEvent()
	{
		if (_preparedEvent != TrackEventName.TE_TERMINATOR)
		{
			DefaultSendEvent(_preparedEvent);
			_preparedEvent = TrackEventName.TE_TERMINATOR;
		}
	}

	private void OnLoginCompleted(LoginCompleted evt)
	{
		foreach (BaseTracker tracker in _trackers)
		{
			Tracking.IUserPropertiesTracker userPropertiesTracker = tracker.UserPropertiesTracker;
			// Trackers without a user-properties tracker are skipped.
			if (userPropertiesTracker != null)
			{
				userPropertiesTracker.SetUserId(_playerData.PlayerId);

				userPropertiesTracker.SetCurrentLevel(_playerData.PlayerLevel);

				// Snapshot taken at login: balances, level, profile data, number of unlocked
				// techs, win rate and days in game.
				userPropertiesTracker.SetProperty(new Dictionary<string, object>
				{
					{BalanceCreditsKey, _playerData.SoftCurrency},
					{BalanceCelestiumKey, _playerData.HardCurrency},
					{LevelKey, _playerData.PlayerLevel},
					{"nickname", _playerData.Nickname},
					{"rating", _playerData.Rating},
					{"techs_unlocked", _playerData.GetTechUnlocks().Count},
					{"winrate", GetWinRate()},
					{"days_in_game", _playerData.DaysInGame},
				});

				// Adds one to a running count on every completed login.
				userPropertiesTracker.IncreaseProperty("sessions_all_time", 1);
			}
		}
	}

	private void OnShipsLoaded(ShipsLoadedEvent evt)
	{
		foreach (BaseTracker tracker in _trackers)
		{
			// The null-conditional call skips trackers without user properties.
			tracker.UserPropertiesTracker?.SetProperty("hangar_slots", _shipyard.SlotsOpen);
		}
	}

	private float GetWinRate()
	{
		Achievements achievements = Achievements.Instance;
		int wins = achievements.GetWins();
		int loss = achievements.GetLoss();
		// Avoids dividing by zero before any game is recorded. Example: 3 wins and 1 loss give 3 /
		// 4 = 0.75.
		if (wins + loss == 0) return 0f;

		return (float) wins / (wins + loss);
	}

	/// <summary>
	/// Typical use: Create(id).AddAttribute(...).Flush(); nothing is sent until Flush.
	/// </summary>
	public EventBuilder Create(TrackEventName eventId)
	{
		return new EventBuilder(eventId);
	}

	/// <summary>
	/// Fluent wrapper over the manager's Instance. Because the constructor calls PrepareEvent,
	/// creating a second builder before flushing the first clears the first builder's attributes
	/// and replaces its pending event.
	/// </summary>
	public class EventBuilder
	{
		public EventBuilder(TrackEventName name)
		{
			Instance.PrepareEvent(name);
		}

		public EventBuilder AddAttribute(string name, int value)
		{
			Instance.AddEventAttribute(name, value);
			return this;
		}

		public EventBuilder AddAttribute(string name, long value)
		{
			// The cast narrows long values to int, so values outside the int range are not kept as
			// given.
			Instance.AddEventAttribute(name, (int) value);
			return this;
		}

		public EventBuilder AddAttribute(string name, float value)
		{
			Instance.AddEventAttribute(name, value);
			return this;
		}

		public EventBuilder AddAttribute(string name, string value)
		{
			Instance.AddEventAttribute(name, value);
			return this;
		}

		public EventBuilder AddCurrentLevel(int level)
		{
			Instance.AddCurrentLevel(level);
			return this;
		}

		public EventBuilder AddCurrentLevel()
		{
			Instance.AddCurrentLevel();
			return this;
		}

		public void Flush()
		{
			Instance.FlushPreparedEvent();
		}
	}
}
