/*
 * Tracks per-ship-class battle limits: free battles, escalating paid-battle prices, rating gates
 * and the reset timer. Counters come from the player's class battle data, and limits come from the
 * class battle settings. Both are matched by ship class, and a class with no player entry counts
 * as zero battles played. Fresh data arrives as JSON or an object and replaces the player's stored
 * data, and CheckLastFreeBattle shows an info popup once free battles run out.
 */
using System;
using System.Linq;
using Data;
using Data.Matchmaking;
using Extensions;
using Services;
using UI.BattleSelection;
using UI.Popup;
using UnityEngine;
using Utils;
using Utils.Localization;
using Serializer;
using Zenject;

public class MatchmakingService
{
    [Inject] private readonly PlayerData _player;
    [Inject] private readonly Settings _settings;
    [Inject] private readonly Localizer _localizer;
    [Inject] private readonly TimeService _timeService;
    [Inject] private readonly PopupManager _popupManager;

    public void UpdateData(string json)
    {
        // Null or empty input leaves the existing class battle data in place.
        if (json.IsNullOrEmpty()) return;

        var data = CustomSerializer.Deserialize<ClassBattleData>(json);
        UpdateData(data);
    }

    public void UpdateData(ClassBattleData data)
    {
        if (null == data) return;

        _player.SetClassBattleData(data);
    }

    public bool HasFreeBattles(Slot slot)
    {
        var category = slot.Main.Blueprint.Class;
        var settingCategory = _settings.ClassBattles.GetCategorySettings(category);
        
        // The result is null when there is no categories list or no entry for the class, and is
        // treated as zero played.
        var battlesPlayed = _player.ClassBattleData.Categories?.FirstOrDefault(x => x.Category == category)
            ?.FreeBattlesPlayed;

        if (false == battlesPlayed.HasValue)
            battlesPlayed = 0;

        var availableBattles = settingCategory.FreeBattles;
        // With 3 free battles and 2 played the result is true; with 3 played it is false.
        return availableBattles > battlesPlayed;
    }

    public int GetPaidBattlePrice(Slot slot)
    {
        var category = slot.Main.Blueprint.Class;
        return GetPaidBattlePrice(category);
    }
    
    public int GetPaidBattlePrice(ShipClass shipClass)
    {
        var settingCategory = _settings.ClassBattles.GetCategorySettings(shipClass);
        
        var battlesPlayed = _player.ClassBattleData.Categories?.FirstOrDefault(x => x.Category == shipClass)
            ?.PaidBattlesPlayed;

        if (false == battlesPlayed.HasValue)
            battlesPlayed = 0;

        // Price grows linearly with the paid battles played: with a cost of 100 and 2 already
        // played, the next one costs 100 * 3 = 300.
        var nextPriceMultiplier = battlesPlayed.Value + 1;
        return settingCategory.CostInCredits * nextPriceMultiplier;
    }

    public (int FreeBattleLeft, int TotalFreeBattles) GetFreeBattlesLeft(ShipClass shipClass)
    {
        var freeBattlesPlayed = _player.ClassBattleData.Categories?.FirstOrDefault(x => x.Category == shipClass)
            ?.FreeBattlesPlayed ?? 0;

        // Settings categories store the class as an int, hence the cast. A class with no settings
        // entry reports 0 total.
        var totalFreeBattles = _settings.ClassBattles.Categories
            .FirstOrDefault(x => x.Category == (int)shipClass)
            ?.FreeBattles ?? 0;

        // Clamped at zero, so playing beyond the configured total never yields a negative count.
        return (Math.Max(0, totalFreeBattles - freeBattlesPlayed), totalFreeBattles);
    }

    public bool IsRatingEnoughForClassBattles(out int currentRating, out int requiredRating)
    {
        var limitations = _settings.ClassBattles.LevelLimits;
        var activeLimitation =
            limitations.FirstOrDefault(x => x.maxLevel >= _player.PlayerLevel) ?? limitations.First();

        requiredRating = activeLimitation.minRating;
        currentRating = _player.Rating;

        return currentRating >= requiredRating;
    }

    /// <summary>
    /// The reset time is cast to int before the time service computes the seconds remaining.
    /// </summary>
    public int GetClassResetTimeLeft() => _timeService.SecondsLeftTo((int) _player.ClassBattleData.NextResetTime);

    public string GetClassResetTimeLeftText(bool colorize = true)
    {
        var secondsLeft = GetClassResetTimeLeft();
        var localizedText = _localizer.GetLocalizedTime(secondsLeft);

        if (colorize)
            localizedText = StringUtil.GetColoredString(localizedText, new Color32(128, 214, 139, 255));

        return localizedText;
    }

    public void CheckLastFreeBattle(Blueprint ship)
    {
        if (ship == null) return;
        
        var shipClass = ship.Class;
        var freeBattlesPlayed = _player.ClassBattleData.Categories?.FirstOrDefault(x => x.Category == shipClass)
            ?.FreeBattlesPlayed ?? 0;

        var totalFreeBattles = _settings.ClassBattles.Categories
            .FirstOrDefault(x => x.Category == (int)shipClass)
            ?.FreeBattles ?? 0;

        var paidBattlesPlayed =
            _player.ClassBattleData.Categories?.FirstOrDefault(x => x.Category == shipClass)?.PaidBattlesPlayed ?? 0;

        // The popup appears only at the point where free battles are used up and no paid battle
        // has been played yet.
        if (freeBattlesPlayed >= totalFreeBattles && paidBattlesPlayed == 0)
        {
            _popupManager.ShowPopupOnPlayerMenu<ClassBattlesInfoPopup>();
        }
    }
}
