/*
 * Applies progression and currency changes to the player data: experience gain with level-ups,
 * direct level and experience sets from server responses, and currency balances. Level-ups report
 * the new level to the games service and can queue level-up popups. The XP requirement is read
 * from settings for the level after the current one, so it changes as the level rises.
 */
using Extensions;
using Server.Response;
using Utils.GamesService;
using UI.Popup;
using UnityEngine;
using Zenject;
using Data;
using Data.Purchases;
using Utils;

public class PlayerService
{
    [Inject] private PlayerData _player;
    [Inject] private Settings _settings;
    [Inject] private PopupManager _popupManager;
    [Inject] private Data.BlueprintDatabase _blueprintDatabase;
    
    private int CurrentLevel
    {
        get => _player.PlayerLevel;
        set => _player.PlayerLevel = value;
    }
    
    private long CurrentExperience
    {
        get => _player.PlayerExperience;
        set => _player.PlayerExperience = value;
    }

    public bool IsMaxLevel => CurrentLevel >= _settings.MaxLevel;

    /// <summary>
    /// Loops to allow several level-ups from one gain. Example: at level 1 with 80 XP, gaining 150
    /// with 100 needed for level 2 and 200 for level 3 gives 230, then level 2 with 130 left, then
    /// the loop stops. The popup is queued for the new level before the increment, and experience
    /// is written back only after the loop.
    /// </summary>
    internal void AddExperience(long gained, bool showPopups = false)
    {
        var currentExperience = CurrentExperience;
        currentExperience += gained;

        var nextLevelExp = NextLevelExpRequirement;
        while (currentExperience >= nextLevelExp)
        {
            if (showPopups) ShowLevelUpPopup(CurrentLevel + 1);
            CurrentLevel++;
            currentExperience -= nextLevelExp;
            nextLevelExp = NextLevelExpRequirement;
            
            ReportLevel(CurrentLevel);
        }

        CurrentExperience = currentExperience;
    }

    /// <summary>
    /// Experience is always overwritten. The level report and popup happen only when the level
    /// actually changes.
    /// </summary>
    internal void SetLevelAndExperience(long newLevel, long newExperience, bool showPopup = false)
    {
        CurrentExperience = newExperience;
        
        if (CurrentLevel != newLevel)
        {
            CurrentLevel = newLevel.ToInt();

            ReportLevel(newLevel);
            
            if (showPopup) ShowLevelUpPopup(newLevel.ToInt());
        }
    }

    internal void ApplyPlayerValuesResponse(PlayerValuesResponse response)
    {
        ApplyCurrencyResponse(response.Currency);
        // No popup is passed here, so server-driven level changes are applied silently.
        SetLevelAndExperience(response.Level, response.Experience);

        _player.Rating = response.Rating.ToInt();
    }
    
    internal void ApplyTutorialResourcesResponse(TutorialResourcesResponse response)
    {
        ApplyCurrencyResponse(response.Currency);
        _player.TutorialData = response.TutorialData;
        _player.GalaxyExplorationData = response.GalaxyExplorationData;
        _player.Boosters = response.BoostersData;
    }

    /// <summary>
    /// Each delta is taken before its field is overwritten. Going from 100 to 150 soft yields +50,
    /// and a drop in balance yields a negative delta.
    /// </summary>
    internal Price ApplyCurrencyResponse(CurrencyResponse response)
    {
        var receivedSoftValue = response.NewSoftValue - _player.SoftCurrency;
        _player.SoftCurrency = response.NewSoftValue;

        var receivedHardValue = response.NewHardValue - _player.HardCurrency;
        _player.HardCurrency = response.NewHardValue;

        var receivedChipsValue = response.NewChipsValue - _player.Chips;
        _player.Chips = response.NewChipsValue;
        
        var receivedGoldChipsValue = response.NewGoldChipsValue - _player.GoldChips;
        _player.GoldChips = response.NewGoldChipsValue;

        return new Price(receivedSoftValue, receivedHardValue, receivedChipsValue, receivedGoldChipsValue);
    }

    private void ReportLevel(long level)
    {
        var gamesService = GamesServiceManager.Instance;
        gamesService.ReportScore("level", level, res =>
        {
            Debug.Log($"Games Service Score Reported With Result: {res}");
        });
    }
    
    private void ShowLevelUpPopup(long level)
    {
        _popupManager.AddLevelUpPopupsToQueue(level);
    }
    
    /// <summary>
    /// Reads CurrentLevel on every access, so inside the level-up loop it gives the requirement for
    /// the next level after each increment.
    /// </summary>
    internal long NextLevelExpRequirement => _settings.GetXPRequirementForLevel(CurrentLevel + 1);
}
