/*
 * Decides whether a ship may go into a shipyard slot, and then either shows a warning or replace
 * popup or runs the caller's action directly. It also loads ships, repair timers and durabilities
 * from serialized server data into the injected Shipyard. CheckSlot classifies a slot, and
 * CheckReplace and CheckBuy act on that result for the slot currently selected in ShipyardUI.
 * Scheme helpers compare the schemes the player holds with a blueprint's cost, and InstantiateShip
 * builds and configures Ship objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Modules;
using Serializer;
using UI;
using UI.Popup;
using Zenject;
using Transform = UnityEngine.Transform;

public class ShipService
{
    [Inject] private readonly Settings _settings = default;
    [Inject] private readonly Shipyard _shipyard = default;
    [Inject] private readonly PlayerData _playerData = default;
    [Inject] private readonly PopupManager _popupManager = default;
    [Inject] private readonly BlueprintDatabase _blueprintDatabase = default;
    [Inject] private readonly IInstantiator _instantiator = default;

    private ShipyardUI ShipyardUi => NonPersistentSingleton<ShipyardUI>.Instance;

    /// <summary>
    /// Smallest requiredLevel above the player's level among purchasable blueprints, or 100 when
    /// none is higher. For example, required levels 3, 5 and 8 with the player at level 5 give 8.
    /// </summary>
    public int ShipLevelHard => _blueprintDatabase
        .VisibleForPurchaseBlueprints
        .Select(x => x.requiredLevel)
        .Where(x => x > _playerData.PlayerLevel)
        .DefaultIfEmpty(100)
        .Min();

    /// <summary>
    /// The checks run in a fixed order: locked, then empty, then trial. A trial ship gives
    /// Obtainable only when shipTrialId equals its ShipTrialId, so a null id always yields
    /// NonReplaceable for a trial ship.
    /// </summary>
    public CheckSlotResult CheckSlot(int slot, string shipTrialId = null)
    {
        if (slot >= _shipyard.SlotsOpen)
        {
            return CheckSlotResult.Locked;
        }

        var ship = ShipyardUi.GetShip(slot);
        if (ship == null)
        {
            return CheckSlotResult.Empty;
        }

        if (ship.IsTrial)
        {
            if (shipTrialId != null && shipTrialId == ship.ShipTrialId)
            {
                return CheckSlotResult.Obtainable;
            }

            return CheckSlotResult.NonReplaceable;
        }

        return CheckSlotResult.Replaceable;
    }

    /// <summary>
    /// The current slot is checked without a trial id, so a trial ship there always reads as
    /// NonReplaceable. An empty slot runs replaceAction at once, with no popup.
    /// </summary>
    public void CheckReplace(Action replaceAction, int trialDurability = 0)
    {
        switch (CheckCurrentSlot())
        {
            case CheckSlotResult.Replaceable:
                ShowReplacePopup(replaceAction, trialDurability);
                break;
            case CheckSlotResult.NonReplaceable:
            case CheckSlotResult.Obtainable:
                ShowNonReplaceablePopup();
                break;
            case CheckSlotResult.Locked:
                ShowLockedSlotPopup();
                break;
            case CheckSlotResult.Empty:
                replaceAction.Invoke();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Returns true only when buyAction ran immediately. The replace popup defers the action, so
    /// that path returns false even if the player later confirms. bundleId is used as the trial id,
    /// so a trial slot holding the same bundle counts as obtainable.
    /// </summary>
    public bool CheckBuy(Action buyAction, string bundleId)
    {
        var slot = ShipyardUi.CurrentSlotIndex;
        switch (CheckSlot(slot, bundleId))
        {
            case CheckSlotResult.Locked:
                ShowLockedSlotPopup();
                break;
            case CheckSlotResult.NonReplaceable:
                ShowNonReplaceablePopup();
                break;
            case CheckSlotResult.Replaceable:
                // The slot index is captured now. RecheckSlot runs the purchase only if the player
                // is still on that slot when confirming.
                ShowReplacePopup(() => RecheckSlot(slot, buyAction));
                break;
            case CheckSlotResult.Empty:
            case CheckSlotResult.Obtainable:
                buyAction.Invoke();
                return true;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return false;
    }

    public bool CheckSchemesForShip(string shipId)
    {
        var blueprint = _blueprintDatabase.GetBlueprint(shipId);
        var hasSchemesCount = GetSchemesCountForShip(shipId);
        // Holding exactly SchemeCost schemes is enough and returns true.
        return blueprint.SchemeCost <= hasSchemesCount;
    }

    public long GetSchemesMaxCountForShip(string shipId)
    {
        var blueprint = _blueprintDatabase.GetBlueprint(shipId);
        return blueprint.SchemeCost;
    }

    /// <summary>
    /// Returns 0 when the player has no scheme entry for this ship.
    /// </summary>
    public int GetSchemesCountForShip(string shipId)
    {
        var shipSchemes = _playerData.ShipSchemes.Schemes.FirstOrDefault(x => x.Id == shipId);
        return shipSchemes?.Count ?? 0;
    }

    private void RecheckSlot(int initialSlot, Action onSuccess)
    {
        if (initialSlot == ShipyardUi.CurrentSlotIndex)
        {
            onSuccess?.Invoke();
        }
    }

    public CheckSlotResult CheckCurrentSlot() => CheckSlot(ShipyardUi.CurrentSlotIndex);

    /// <summary>
    /// If the current slot holds no ship, nothing is shown and yesCallback is never called. A
    /// positive trialDurability selects the trial-replacement popup.
    /// </summary>
    public void ShowReplacePopup(Action yesCallback, int trialDurability = 0)
    {
        var currentShip = ShipyardUi.GetCurrentShip();
        if (currentShip == null)
        {
            return;
        }

        string name = currentShip.Blueprint.GetLocalizedFullName(" ");
        if (trialDurability > 0)
        {
            _popupManager.ShowReplaceByTrialPopup(name, trialDurability, yesCallback);
            return;
        }

        _popupManager.ShowReplacePopup(name, yesCallback);
    }

    public void ShowNonReplaceablePopup()
    {
        _popupManager.ShowWarningPopup("%NON_REPLACEBLE_SLOT_POPUP_TITLE%", "%NON_REPLACEBLE_SLOT_POPUP_MESSAGE%", "OK");
    }

    public void ShowLockedSlotPopup()
    {
        _popupManager.ShowWarningPopup("%LOCKED_SLOT_POPUP_TITLE%", "%LOCKED_SLOT_POPUP_MESSAGE%", "OK");
    }

    public void SetShips(string serializedData)
    {
        SetShips(CustomSerializer.Deserialize<Dictionary<string, string>>(serializedData));
    }

    /// <summary>
    /// Expects the keys "ships", "repairTime" and "durability", and throws KeyNotFoundException if
    /// one is missing. Ships are stored and the active slot is reset before ShipsLoadedEvent, so
    /// listeners see the new data. The scene change starts before the timers are applied.
    /// </summary>
    public void SetShips(IDictionary<string, string> data)
    {
        var ships = CustomSerializer.Deserialize<List<SlotData>>(data["ships"]);
        _shipyard.SetShips(ships);
        _shipyard.ResetCurrentActiveSlot();
        EventManager.Send<ShipsLoadedEvent>(new ShipsLoadedEvent());
        BehaviourSingleton<Doors>.Instance.CloseAndChangeScene(SceneName.PlayerMenu);

        var serializedTimers = data["repairTime"];
        var serializedDurabilities = data["durability"];

        SetTimers(serializedTimers, serializedDurabilities);
    }


    /// <summary>
    /// Also requires "serverTime", parsed as a long and stored before the timers are applied.
    /// </summary>
    public void SetTimers(string result)
    {
        var data = CustomSerializer.Deserialize<Dictionary<string, string>>(result);
        var serializedTimers = data["repairTime"];
        var serializedDurabilities = data["durability"];
        _playerData.ServerTime = long.Parse(data["serverTime"]);

        SetTimers(serializedTimers, serializedDurabilities);
    }

    /// <summary>
    /// Both lists are handed to the shipyard together, and TimersLoadedEvent carries the same
    /// timers list.
    /// </summary>
    public void SetTimers(string serializedTimers, string serializedDurability)
    {
        var timers = CustomSerializer.Deserialize<List<int>>(serializedTimers);
        var durabilities = CustomSerializer.Deserialize<List<int>>(serializedDurability);

        _shipyard.SetTimerAndDurabilities(timers, durabilities);

        EventManager.Send<TimersLoadedEvent>(new TimersLoadedEvent { Timers = timers });
    }

    public bool IsBuyingWithHardAllowed() => _settings.ShipsHardSell.Check(_playerData.ConversionData);

    public Ship InstantiateShip(ShipKind kind, bool player, ModulesData modulesData, Ship parent = null,
        Transform root = null)
    {
        // Any kind other than Battle or Demo uses the build prefab.
        var prefab = kind switch
        {
            ShipKind.Battle => _blueprintDatabase.BattleShipPrefab,
            ShipKind.Demo => _blueprintDatabase.DemoShipPrefab,
            _ => _blueprintDatabase.BuildShipPrefab
        };
        // Demo ships go through the Zenject instantiator, which fills their injected fields. Other
        // kinds use plain Unity Instantiate, which performs no injection.
        var ship = kind == ShipKind.Demo
            ? _instantiator.Instantiate<Ship>(prefab, root)
            : UnityEngine.Object.Instantiate(prefab, root);

        ship.Parent = parent;
        ship.IsPlayer = player;
        ship.SetModulesData(modulesData);
        return ship;
    }

    /// <summary>
    /// A blueprint counts as free when its durability is zero.
    /// </summary>
    public bool IsFreeShip(string blueprint) => _blueprintDatabase.GetBlueprint(blueprint).durability == 0;
}
