using System.Linq;
using Data;
using UnityEngine;
using Zenject;

namespace Advertisement
{
    /// <summary>
    /// Shows the promo placement set up for a ship class to the players its targeting rules select
    /// (level, days in game, money spent, attribution), at most MaxCount times; 0 means no limit,
    /// as does a MaxDays or MaxSpentMoney of 0.
    /// </summary>
    public class PlacementService
    {
        private const string ShownCountKey = "placement_shown_";

        [Inject] private readonly Settings _settings;
        [Inject] private readonly PlayerData _player;
        [Inject] private readonly IPromoPlacements _promoPlacements;

        public void ShowShipClass(ShipClass shipClass, int level)
        {
            var placement = _settings.Placements?.FirstOrDefault(p => p.ShipCategory == shipClass && Fits(p, level));
            if (placement == null)
            {
                return;
            }

            PlayerPrefs.SetInt(ShownCountKey + placement.Id, ShownCount(placement) + 1);
            _promoPlacements.ShowPlacement(placement.Id);
        }

        private bool Fits(PlacementSettings placement, int level)
        {
            return level >= placement.MinLevel
                   && (placement.MaxCount <= 0 || ShownCount(placement) < placement.MaxCount)
                   && _player.DaysInGame >= placement.MinDays
                   && (placement.MaxDays <= 0 || _player.DaysInGame <= placement.MaxDays)
                   && _player.MoneySpent >= placement.MinSpentMoney
                   && (placement.MaxSpentMoney <= 0 || _player.MoneySpent <= placement.MaxSpentMoney)
                   && placement.ConversionFilters.Check(_player.ConversionData);
        }

        private static int ShownCount(PlacementSettings placement)
        {
            return PlayerPrefs.GetInt(ShownCountKey + placement.Id);
        }
    }
}
