/*
 * Keeps the player's ship slots and their repair state, and handles repairs and build uploads with
 * the server. SetShips supplies the slot list. SetTimerAndDurabilities supplies repair timers and
 * durabilities as parallel lists, both keyed by slot index. Timers are stored as deadlines on
 * Time.realtimeSinceStartup. A subscribed tick removes each expired timer, refills that slot's
 * durability from its main blueprint and raises ShipRepairTimeEnded. Instant repairs store their
 * slot in _repairSlot before sending, and OnInstantRepair reads it back when the server answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Events;
using Serializer;
using Server.Request;
using UI;
using UI.Popup;
using UnityEngine;
using Utils;
using Utils.Localization;
using Zenject;

public class Shipyard : MonoBehaviour
{
	/// <summary>
	/// Serialized container for locale keys; errorId is the first argument of the popup shown when
	/// a slot purchase fails.
	/// </summary>
	[Serializable]
	class ShipyardLocales
	{
		public string errorId = "%ERROR%";
	}
	
	[Inject]
	private PlayerData _playerData;
	[Inject]
	private ServerManager _serverManager;
	[Inject]
	private PopupManager _popupManager;
	[Inject]
	private Localizer _localizer;
	[Inject]
	private TimerUpdater _timerUpdater;
	[Inject]
	private BlueprintDatabase _blueprintDatabase;
	[Inject]
	private ShipService _shipService;
	[Inject]
	private FirstTimeFlow _firstTimeFlow;

	[SerializeField]
	private Popup _repairPopup;

	/// <summary>
	/// Upper bound for AllSlotsOpen: a slot count at or above it counts as all slots open.
	/// </summary>
	public const  int                    MaxSlots           = 10;
	private       List<SlotData>         _slotDatas         = new List<SlotData>();
	/// <summary>
	/// Maps a slot index to an absolute repair deadline in whole seconds of
	/// Time.realtimeSinceStartup; a key exists only while a repair timer is pending.
	/// </summary>
	private       Dictionary<int, int>   _timers            = new Dictionary<int, int>();
	/// <summary>
	/// Maps a slot index to its last known durability; GetDurability ignores this value and reports
	/// 0 while the slot has a timer.
	/// </summary>
	private       Dictionary<int, int>   _durabilities      = new Dictionary<int, int>();
	[SerializeField]
	private ShipyardLocales locales;
	/// <summary>
	/// Slot of the last instant-repair request, needed because OnInstantRepair takes no arguments.
	/// </summary>
	private int _repairSlot;
	
	public int CurrentActiveSlot { get; private set; }
	
	/// <summary>
	/// Returns null instead of throwing when the active slot lies past the end of the list.
	/// </summary>
	public SlotData CurrentSlotData => _slotDatas.ElementAtOrDefault(CurrentActiveSlot);

	/// <summary>
	/// SlotIsEmpty covers both an out-of-range slot and a slot whose current build is null.
	/// </summary>
	public SlotReadyStatus CurrentShipReadyStatus {
		get {
			var slotData = GetSlotData(CurrentActiveSlot);
			var build = slotData?.CurrentBuildData;
			if (build != null) {
				return !build.CheckDataBattleReady() ? SlotReadyStatus.NotReady : SlotReadyStatus.Ready;
			}

			return SlotReadyStatus.SlotIsEmpty;
		}
	}

	void Awake()
	{
		EventManager.Attach<ShipyardSlotActivated>(OnShipyardSlotActivated);
		EventManager.Attach<Events.Purchase.ShipyardSlotPurchaseEvent>(OnSlotPurchase);
	}
	
	private void OnDestroy() {
		EventManager.Detach<Events.Purchase.ShipyardSlotPurchaseEvent>(OnSlotPurchase);
		EventManager.Detach<ShipyardSlotActivated>(OnShipyardSlotActivated);
		// Injection may not have run by the time the object is destroyed, so the tick is only
		// unsubscribed when the updater is set.
		if (_timerUpdater != null) {
			_timerUpdater.Unsubscribe(OnTick);
		}
	}

	[Inject]
	private void OnInject() {
		// Subscribes here rather than in Awake because _timerUpdater comes from injection.
		_timerUpdater.Subscribe(OnTick,true);
	}

	private void OnTick() {
		// The keys are copied to a list because expired entries are removed from _timers inside
		// the loop.
		var keys = _timers.Keys.ToList();
		foreach (var key in keys) {
			// Only a strictly negative remaining time counts as expired; a deadline equal to the
			// current time expires on a later tick.
			if(GetTimeToRepair(key) < 0) {
				if(_slotDatas.TryGetValue(key, out var savedSlotData) && savedSlotData != null) {
					var bp = _blueprintDatabase.GetMainBlueprint(savedSlotData.CurrentBuildData);
					_durabilities[key] = bp.durability;
				}
				_timers.Remove(key);
				EventManager.Send(new Events.ShipRepairTimeEnded(key));
			}
		}
	}

	void OnShipyardSlotActivated(ShipyardSlotActivated e)
	{
		CurrentActiveSlot = e.Slot;
	}

	void OnSlotPurchase(Events.Purchase.ShipyardSlotPurchaseEvent e)
	{
		// A failed purchase still falls through: the balances from the event are applied, the load
		// popup is hidden and the ships are reloaded either way.
		if(!e.Success)
		{
			_popupManager.ShowOkPopup(locales.errorId, e.FailureReason, "OK", null);
		}
		_playerData.HardCurrency = e.NewHardValue;
		_playerData.SoftCurrency = e.NewSoftValue;
		_popupManager.HideLoadPopup();
		_serverManager.LoadShips();
		_firstTimeFlow.data.OnSlotPurchase?.Invoke();
	}

	public void ResetCurrentActiveSlot()
	{
		CurrentActiveSlot = 0;
		// The slot index is reset even when no ShipyardUI instance exists; only the UI reset is
		// skipped.
		if (NonPersistentSingleton<ShipyardUI>.Instance == null)
			return;
		NonPersistentSingleton<ShipyardUI>.Instance.ResetCurrentShownSlot();
	}


	/// <summary>
	/// Position i in both lists belongs to slot i, and newDurabilities needs at least as many
	/// entries as newTimers. All timers are cleared, but stored durabilities of slots past the
	/// list's end are kept.
	/// </summary>
	public void SetTimerAndDurabilities(IList<int> newTimers, IList<int> newDurabilities) {
		_timers.Clear();
		for (int i = 0; i < newTimers.Count; ++i) {
			if (newTimers[i] > 0) {
				// Turns remaining seconds into a deadline: 120 s received at realtime 50.7 gives
				// 170, so GetTimeToRepair reads 110 at time 60. Entries of zero or less start no
				// timer.
				_timers[i] = newTimers[i] + (int)Time.realtimeSinceStartup;
			}
			_durabilities[i] = newDurabilities[i];
		}
	}

	public float GetTimeToRepairCurrent() {
		return GetTimeToRepair(CurrentActiveSlot);
	}

	public float GetTimeToRepair(int slot) {
		// Without a timer this is 0 minus the current time, which is negative after startup, so
		// callers treat the slot as not repairing.
		return (_timers.ContainsKey(slot) ? _timers[slot] : 0) - Time.realtimeSinceStartup;
	}

	public bool IsRepairRequired() {
		return IsRepairRequired(CurrentActiveSlot);
	}

	public bool IsRepairRequired(int slot) {
		// Checks the given slot's data, and likewise for the free-ship test below.
		var slotData = GetSlotData(slot);
		// An empty or out-of-range slot never needs repair.
		if (slotData == null) {
			return false;
		}

		if (_shipService.IsFreeShip(slotData.CurrentBuildData.Main.Blueprint)) {
			return false;
		}

		// A slot is blocked while its timer runs or when its durability is 0, which includes slots
		// with no stored durability.
		return GetTimeToRepair(slot) > 0 || GetDurability(slot) == 0;
	}

	public int GetDurability(int slot) {
		// A pending timer means the ship is still repairing, so the slot reports no durability
		// whatever value is stored.
		if (_timers.ContainsKey(slot)) {
			return 0;
		}
		return _durabilities.ContainsKey(slot) ? _durabilities[slot] : 0;
	}

	public void SetShips(IList<SlotData> ships)
	{
		_slotDatas.Clear();
		// Replaces the whole list. Null entries stand for slots without a ship, and GetShipIds,
		// GetTopShip and CurrentShipReadyStatus skip them.
		_slotDatas.AddRange(ships);
	}

	public void UploadBuild(int slot, int buildIndex, bool battleReady, ShipBuildData build)
	{
		// The local slot takes the player's current nickname before the build is serialized and
		// sent with its slot, build index and battle-ready flag.
		_slotDatas[slot].playerName = _playerData.Nickname;
		var shipData = CustomSerializer.Serialize(build, Newtonsoft.Json.Formatting.None, true);
		_serverManager.UploadShip(shipData, slot, battleReady, buildIndex);
	}

	public void ChangeBuildIndexOnServer(int slot, int buildIndex, bool battleReady)
	{
		_slotDatas[slot].playerName = _playerData.Nickname;
		_serverManager.ChangeActiveBuild(slot, battleReady, buildIndex);
	}

	public bool SetSlotBuild(ShipBuildData newData, int slot, int buildIndex
	) {
		var changed = false;
		ShipBuildData savedData = _slotDatas[slot].Builds[buildIndex];
		
		// Main is compared with !=, and the saved build changes only when that comparison reports
		// a difference. ShipBuiltEvent fires once if either part changed.
		if (savedData.Main != newData.Main) {
			savedData.Main = newData.Main;
			changed = true;
		}
		// When saved Supports is null, the new supports are stored.
		if (newData.Supports != null && savedData.Supports?.SequenceEqual(newData.Supports) != true) {
			// A null new Supports list leaves the saved supports untouched, and an equal sequence
			// is not replaced.
			savedData.Supports = newData.Supports;
			changed = true;
		}
		if (changed) {
			EventManager.Send(new ShipBuiltEvent());
		}
		return changed;
	}

	public List<string> GetShipIds()
	{
		// Null slots are skipped; each remaining slot yields the blueprint id of its current
		// build's main ship.
		return _slotDatas
			  .Where(x => x != null)
			  .Select(x => x.CurrentBuildData.Main.Blueprint)
			  .ToList();
	}

	public SlotData GetSlotData(int slot)
	{
		if (slot < 0 || slot >= _slotDatas.Count)
		{
			return null;
		}
		return _slotDatas[slot];
	}

	public int SlotsOpen => _slotDatas.Count;

	public bool AllSlotsOpen => SlotsOpen >= MaxSlots;

	void SetTimer(int slot, int newTime) {
		// The current time is truncated to whole seconds before the duration is added, the same as
		// in SetTimerAndDurabilities.
		_timers[slot] = ((int) Time.realtimeSinceStartup) + newTime;
	}

	public (SlotData data, Blueprint bp) GetTopShip()
	{
		SlotData topSlotData = null;
		Blueprint topBlueprint = null;
		//go through every valid ship and sees who is the best one
		foreach (var slotData in _slotDatas)
		{
			// Slots with no data or no main ship are skipped.
			var main = slotData?.CurrentBuildData.Main;
			if (main == null)
			{
				continue;
			}

			var blueprint = _blueprintDatabase.GetBlueprint(main.Blueprint);
			
			// The highest requiredLevel wins and a tie keeps the earlier slot; with no ships, both
			// parts of the result are null.
			if (topSlotData == null || blueprint.requiredLevel > topBlueprint.requiredLevel)
			{
				topSlotData = slotData;
				topBlueprint = blueprint;
			}
		}

		return (topSlotData, topBlueprint);
		}

	public void RepairCurrentShip()
	{
		int slot = CurrentActiveSlot;
		var shipBlueprint = GetShipBlueprint(slot);
		// A slot at zero durability with no timer running has the whole repair time ahead.
		var timeRemaining = _timers.ContainsKey(slot) ? GetTimeToRepair(slot) : shipBlueprint.repairTime * 60;
		// The price scales with the share of repair time left: a 10-minute repair with 150 s left
		// gives progress 0.25, so a repairCost of 20 becomes 5 after rounding up.
		var progress = timeRemaining / (shipBlueprint.repairTime * 60);
		var hardPrice = Mathf.CeilToInt(shipBlueprint.repairCost * progress);
		if (_playerData.HardCurrency >= hardPrice)
	{
			// Stored before sending so that OnInstantRepair updates the slot that was charged,
			// even if the active slot changes meanwhile.
			_repairSlot = slot;
			_serverManager.Send(new InstantRepairRequest(slot, shipBlueprint.name, hardPrice, false, OnInstantRepair));
			// The repair, ship name, cost and current level are logged as one tracker event after
			// the request is sent.
			var trackerManager = BehaviourSingleton<TrackerManager>.Instance;
			trackerManager.PrepareEvent(TrackEventName.TE_RepairCelestium);
			trackerManager.AddEventAttribute("Ship", shipBlueprint.name);
			trackerManager.AddEventAttribute("CelestiumCost", hardPrice);
			trackerManager.AddCurrentLevel();
			trackerManager.FlushPreparedEvent();
		}
		else
		{
			_popupManager.ShowNotEnoughHard();
		}
	}
	
	public void RepairShipWithoutPrice(bool forFree = false)
	{
		Blueprint shipBlueprint = GetShipBlueprint(CurrentActiveSlot);
		// Sends the same request with a price of 0; forFree is passed through unchanged.
		_repairSlot = CurrentActiveSlot;
		_serverManager.Send(new InstantRepairRequest(CurrentActiveSlot, shipBlueprint.name, 
		                                             0, forFree, OnInstantRepair));
	}
	
	private Blueprint GetShipBlueprint(int slot)
	{
		return _blueprintDatabase.GetMainBlueprint(_slotDatas[slot].CurrentBuildData);
	}

	private void OnInstantRepair()
	{
		// Uses the slot that sent the request.
		int slot = _repairSlot;
		// Durability returns to the main blueprint's full value. The zero-length timer is removed
		// on a later tick, which also raises ShipRepairTimeEnded.
		var savedData = _slotDatas[slot].CurrentBuildData;
		var bp = _blueprintDatabase.GetMainBlueprint(savedData);
		_durabilities[slot] = bp.durability;
		SetTimer(slot, 0);
		_popupManager.CreatePopup(_repairPopup);
	}
	
	public enum SlotReadyStatus
	{
		Ready,
		NotReady,
		SlotIsEmpty
	}
}
