/*
 * Maps each TrackEventName to the string that names the event and to the TrackerMask flags it is
 * granted for. The table is built once in Awake and is only read afterwards. IsGranted checks
 * whether a tracker flag set overlaps an event's flags, and GetTrackEventName returns the event's
 * string. Both methods look up the same dictionary, so an event missing from the table is refused
 * by the first and gets an empty name from the second. Neither may be called before Awake has run,
 * because until then the dictionary field is null and the lookup throws a NullReferenceException.
 */
using System.Collections.Generic;


/// <summary>
/// The only lifecycle hook used here is Awake. Its override keeps the base call, so the base
/// class's own setup still runs before the table is filled.
/// </summary>
public class TrackPermissions : BehaviourSingleton<TrackPermissions> {
    /// <summary>
    /// Pairs an event string with its tracker flags, and neither can change after construction.
    /// Because the class is private, callers only ever receive the bool and string results of the
    /// outer methods, never the mask itself.
    /// </summary>
    private class Permission {
        /// <summary>
        /// This is the exact string that GetTrackEventName returns. It does not always match the
        /// enum member's name: TE_BattleArenaEnd carries "BattleArena", TE_VideoRewardedOpen
        /// carries "RewardedVideo", and the TE_Tutorial_ members drop the Tutorial_ prefix. Casing
        /// is mixed too, with snake_case "game_start" next to PascalCase "FirstLaunch", so each
        /// string must be copied exactly when adding entries.
        /// </summary>
        public readonly string EventId;

        /// <summary>
        /// Holds the set of trackers the event is granted for, built with | in the table. It is
        /// only ever tested through IsGranted.
        /// </summary>
        private readonly TrackerMask _trackerMask;

        /// <summary>
        /// Stores both values as given, with no checks. A null or empty string would be accepted. A
        /// zero mask would also be accepted, and it would make every IsGranted call on this entry
        /// return false.
        /// </summary>
        public Permission(string eventId, TrackerMask trackerMask) {
            EventId = eventId;
            _trackerMask = trackerMask;
        }

        /// <summary>
        /// Tests for overlap, not containment: the result is true when at least one flag in mask is
        /// also in the stored set, even if other requested flags are absent.
        /// </summary>
        public bool IsGranted(TrackerMask mask) {
            // Take a stored set of DevToDev | Firebase. A query of Firebase gives a nonzero AND,
            // so the result is true. AppsFlyer alone gives zero, so it is false. AppsFlyer |
            // Firebase is still true, because Firebase overlaps. A query mask of zero ANDs to zero
            // with anything, so it always returns false.
            return (_trackerMask & mask) != 0;
        }
    }

    /// <summary>
    /// Keyed by TrackEventName, so each enum member has at most one entry. It has no initializer,
    /// so it holds null until Awake assigns the finished dictionary. Nothing after Awake adds,
    /// removes or replaces entries.
    /// </summary>
    private Dictionary<TrackEventName, Permission> _permissions;

    /// <summary>
    /// Callers may pass one tracker flag or several combined with |. The result is true only when
    /// the event has an entry and that entry shares at least one flag with mask.
    /// </summary>
    public bool IsGranted(TrackEventName eventId, TrackerMask mask) {
        // The && short-circuits, so permission.IsGranted is reached only when TryGetValue found
        // the key. For a missing key, permission is left null and the result is false without
        // touching it. For example, TE_LevelUp_6 asked about DevToDev returns false because its
        // entry holds AppsFlyer alone, while the same event asked about AppsFlyer returns true.
        return _permissions.TryGetValue(eventId, out var permission) && permission.IsGranted(mask);
    }

    /// <summary>
    /// Returns the stored string whichever trackers the event is granted for. A caller that must
    /// both name an event and check a tracker has to call IsGranted as well.
    /// </summary>
    public string GetTrackEventName(TrackEventName eventId) {
        // A missing key yields string.Empty rather than null or an exception. Since no entry in
        // the table stores an empty string, an empty result means the event has no entry. For
        // example, TE_GameStart returns "game_start".
        return _permissions.TryGetValue(eventId, out var permission) ? permission.EventId : string.Empty;
    }

    /// <summary>
    /// Unity calls this when the component wakes. Another object's Awake that queries this
    /// component could run first, depending on script execution order, and would then find the
    /// table still null.
    /// </summary>
    protected override void Awake() {
        // Calls the base Awake first, so the base class's own setup happens before the table
        // exists.
        base.Awake();
        // The collection initializer calls Add for each entry. Listing the same TrackEventName
        // twice would therefore throw ArgumentException here, and the field would stay null,
        // because it is assigned only after every Add succeeds. To add an event, append an entry
        // with its exact string and the | of every tracker it should reach; an enum member left
        // out is refused by IsGranted. Facebook appears only on TE_TutorialFinish and TE_LevelUp.
        // AppsFlyer appears on game_start, tutorial_finish, ShopOpenButton, ShopOpenPlus and the
        // level_up_N entries, which hold AppsFlyer alone. Every other entry is DevToDev |
        // Firebase.
        _permissions = new Dictionary<TrackEventName, Permission> {
            { TrackEventName.TE_FirstLaunch, new Permission("FirstLaunch", 
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_GameStart, new Permission("game_start",
                TrackerMask.DevToDev | TrackerMask.Firebase | TrackerMask.AppsFlyer) },
            { TrackEventName.TE_IntroSceneEnter, new Permission("IntroSceneEnter", 
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_SocialEnter, new Permission("SocialEnter", 
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_StartButton, new Permission("StartButton", 
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_BuySlot, new Permission("BuySlot", 
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ModPurchase, new Permission("ModPurchase", 
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ModSupportPurchase, new Permission("ModSupportPurchase", 
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_NextPurchaseAfterBuyCelestium, new Permission("NextPurchaseAfterBuyCelestium", 
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_TutorialStart, new Permission("tutorial_start", 
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_TutorialFinish, new Permission("tutorial_finish",
                TrackerMask.DevToDev | TrackerMask.Facebook | TrackerMask.Firebase | TrackerMask.AppsFlyer) },
            { TrackEventName.TE_LevelUp, new Permission("LevelUp",
                TrackerMask.DevToDev | TrackerMask.Facebook | TrackerMask.Firebase) },
            { TrackEventName.TE_BlackMarketBuy, new Permission("BlackMarketBuy", 
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_LevelUp_6, new Permission("level_up_6",
                TrackerMask.AppsFlyer) },
            { TrackEventName.TE_LevelUp_9, new Permission("level_up_9",
                TrackerMask.AppsFlyer) },
            { TrackEventName.TE_LevelUp_12, new Permission("level_up_12",
                TrackerMask.AppsFlyer) },
            { TrackEventName.TE_LevelUp_14, new Permission("level_up_14",
                TrackerMask.AppsFlyer) },
            { TrackEventName.TE_LevelUp_16, new Permission("level_up_16",
                TrackerMask.AppsFlyer) },
            { TrackEventName.TE_LevelUp_25, new Permission("level_up_25",
                TrackerMask.AppsFlyer) },
            { TrackEventName.TE_LevelUp_30, new Permission("level_up_30",
                TrackerMask.AppsFlyer) },
            { TrackEventName.TE_LevelUp_35, new Permission("level_up_35",
                TrackerMask.AppsFlyer) },
            { TrackEventName.TE_LevelUp_40, new Permission("level_up_40",
                TrackerMask.AppsFlyer) },
            { TrackEventName.TE_LevelUp_45, new Permission("level_up_45",
                TrackerMask.AppsFlyer) },
            { TrackEventName.TE_LevelUp_50, new Permission("level_up_50",
                TrackerMask.AppsFlyer) },
            { TrackEventName.TE_LevelUp_52, new Permission("level_up_52",
                TrackerMask.AppsFlyer) },
            { TrackEventName.TE_BattleArenaEnd, new Permission("BattleArena",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_BattleArenaStart, new Permission("BattleArenaStart", 
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_BuyShip, new Permission("BuyShip",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_BuyTechMixed, new Permission("BuyTechMixed",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_VideoRewardedOpen, new Permission("RewardedVideo",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_VideoRewardedEnd, new Permission("VideoRewardedEnd",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_OfferShownAuto, new Permission("OfferShownAuto",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_OfferShownManual, new Permission("OfferShownManual",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_PlacementUnityIAP, new Permission("PlacementUnityIAP",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_RatingOpen, new Permission("RatingOpen",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ModPurchaseOpen, new Permission("ModPurchaseOpen",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ShopOpenButton, new Permission("ShopOpenButton",
                TrackerMask.DevToDev | TrackerMask.Firebase | TrackerMask.AppsFlyer) },
            { TrackEventName.TE_ShopOpenPlus, new Permission("ShopOpenPlus",
                TrackerMask.DevToDev | TrackerMask.Firebase | TrackerMask.AppsFlyer) },
            { TrackEventName.TE_ShopOpenNotEnough, new Permission("ShopOpenNotEnough",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_BlackMarketOpenButton, new Permission("BlackMarketOpenButton",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_BlackMarketOpenPopup, new Permission("BlackMarketOpenPopup",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_DailyReward, new Permission("DailyReward",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_OpenCampaignMission, new Permission("CampaignOpen",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_StartCampaignMission, new Permission("CampaignBattleStart",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_EndCampaignMission, new Permission("CampaignBattleEnd",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_CampaignReward, new Permission("CampaignReward",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_BattleFleetOpen, new Permission("FleetOpen",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_BattleFleetStart, new Permission("FleetStart",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_BattleFleetEnd, new Permission("FleetEnd",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_BattleArenaButton, new Permission("BattleArenaButton",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_RerollVideo, new Permission("RerollVideo",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_RerollFree, new Permission("RerollFree",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_RerollCelestium, new Permission("RerollCelestium",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_RepairCelestium, new Permission("RepairCelestium",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_RepairVideo, new Permission("RepairVideo",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_RepairFree, new Permission("RepairFree",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ConstructOpen, new Permission("ConstructOpen",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ConstructStart, new Permission("ConstructStart",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ConstructSave, new Permission("ConstructSave",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ConstructCancel, new Permission("ConstructCancel",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ConstructUndo, new Permission("ConstructUndo",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_NewsBrowserOpen, new Permission("NewsBrowserOpen",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_NewsBrowserClosed, new Permission("NewsBrowserClosed",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ShipWinstreakButton, new Permission("ShipWinstreakButton",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ShipWinstreakOpen, new Permission("ShipWinstreakOpen",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ShipWinstreakClaim, new Permission("ShipWinstreakClaim",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ClassBattleStart, new Permission("ClassBattleStart",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ClassBattleEnd, new Permission("ClassBattleEnd",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_TechUpgradeOpen, new Permission("TechUpgradeOpen",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_TechParamUpgrade, new Permission("TechParamUpgrade",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_TechParamUpgradeBooster, new Permission("TechParamUpgradeBooster",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_TechUpgrade, new Permission("TechUpgrade",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ScanLootboxOpen, new Permission("ScanLootboxOpen",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_SlotLootboxPurchase, new Permission("SlotLootboxPurchase",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ScanRechargeCelestium, new Permission("ScanRechargeCelestium",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ScanLootbox, new Permission("ScanLootbox",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ScanLootboxRewardSchema, new Permission("ScanLootboxRewardSchema",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ScanLootboxRewardBoosters, new Permission("ScanLootboxRewardBoosters",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_CelestiumCreditsExchange, new Permission("CelestiumCreditsExchange",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_SchemaCreditsExchange, new Permission("SchemaCreditsExchange",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ResearchShip, new Permission("ResearchShip",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_ResearchMod, new Permission("ResearchMod",
                TrackerMask.DevToDev | TrackerMask.Firebase) },

            { TrackEventName.TE_Tutorial_Dialog2Enter, new Permission("Dialog2Enter",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_ShipShop1Button, new Permission("ShipShop1Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Dialog4Appeared, new Permission("Dialog4Appeared",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_BuyShip1Button, new Permission("BuyShip1Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_BuildShip1Button, new Permission("BuildShip1Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Slot1Fill, new Permission("Slot1Fill",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Slot6Fill, new Permission("Slot6Fill",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Confirmation1Button, new Permission("Confirmation1Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Dialog11Appeared, new Permission("Dialog11Appeared",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Battle1Button, new Permission("Battle1Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Battle1Show, new Permission("Battle1Show",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Battle1End, new Permission("Battle1End",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Dialog13Appeared, new Permission("Dialog13Appeared",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_ScienceTreeModuleTap, new Permission("ScienceTreeModuleTap",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_BuyModule1Button, new Permission("BuyModule1Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Dialog15Appeared, new Permission("Dialog15Appeared",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_BuildShip2Button, new Permission("BuildShip2Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_SlotGunReplace, new Permission("SlotGunReplace",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Confirmation2Button, new Permission("Confirmation2Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Battle2Button, new Permission("Battle2Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Battle2Show, new Permission("Battle2Show",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Battle2End, new Permission("Battle2End",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_ShipShop2Button, new Permission("ShipShop2Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_BuyShip2Button, new Permission("BuyShip2Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Dialog22Appeared, new Permission("Dialog22Appeared",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_BuildShip3Button, new Permission("BuildShip3Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_ModuleInfoShow, new Permission("ModuleInfoShow",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Confirmation3Button, new Permission("Confirmation3Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Dialog24Appeared, new Permission("Dialog24Appeared",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Battle3Button, new Permission("Battle3Button",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Battle3Show, new Permission("Battle3Show",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_Battle3End, new Permission("Battle3End",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_ConfirmName, new Permission("ConfirmName",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_NextShipButton, new Permission("NextShipButton",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
            { TrackEventName.TE_Tutorial_BuySlotButton, new Permission("BuySlotButton",
                TrackerMask.DevToDev | TrackerMask.Firebase) },
        };
    }
}
