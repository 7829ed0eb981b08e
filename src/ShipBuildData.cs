/*
 * Describes a saved ship build, made of one main ship plus optional support ships, and serialises
 * it to JSON with the main ship first. GetModuleDistributionData totals the grid area per module
 * category across the build. Equals and GetHashCode compare the main ship and the supports by
 * value. ClearCells empties each ship's cell list, and CheckDataBattleReady needs the main ship
 * and every support to pass their own readiness check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Data;
using Newtonsoft.Json;

public class ShipBuildData
{
    [JsonProperty("supports", Order = 1)]
    public List<ShipData> Supports { get; set; }
    [JsonProperty("main", Order = 0)]
    public ShipData Main { get; set; }
    
    /// <summary>
    /// Left out of JSON; it is null when Supports is null or empty.
    /// </summary>
    [JsonIgnore]
    public ShipData FirstSupport
    {
        get
        {
            return Supports?.FirstOrDefault();
        }
    }

    /// <summary>
    /// Returns, for every module category, the total grid cells its modules cover; categories with
    /// no modules map to 0. Throws when Main is null.
    /// </summary>
    public Dictionary<ModuleCategories, int> GetModuleDistributionData()
    {
        if (Main == null)
            throw new NullReferenceException("ShipBuildData: main ship is null");

        var dict = new Dictionary<ModuleCategories, int>();
        foreach (ModuleCategories mcat in Enum.GetValues(typeof(ModuleCategories)).Cast<ModuleCategories>())
        {
            dict[mcat] = 0;
        }

        var m = ModuleDatabase.Instance;
        // Number of support ships the main blueprint fields, used below when only one support
        // design is given.
        var supportShipCount = BlueprintDatabase.Instance.GetMainBlueprint(this).supportShipCount;

        var mainCountData = Main.Cells
                .Select(x => m.GetModuleCategoryAndSize(x.Module));
            
            
        foreach (var pair in mainCountData)
        {
            dict[pair.Item1] += pair.Item2.x * pair.Item2.y;
        }
            
        // A single support design stands for all support ships, so its area is multiplied by
        // supportShipCount; e.g. a 2x1 module with a count of 3 adds 6. With several designs, each
        // one is counted once.
        if (Supports != null && Supports.Count == 1)
        {
            var supportCountData = Supports.First().Cells
                .Select(x => m.GetModuleCategoryAndSize(x.Module));
            foreach (var pair in supportCountData)
            {
                dict[pair.Item1] += pair.Item2.x * pair.Item2.y * supportShipCount;
            }
        }
        else if (Supports != null)
        {
            foreach (var support in Supports)
            { 
                var supportCountData = support.Cells
                    .Select(x => m.GetModuleCategoryAndSize(x.Module));
                
                foreach (var pair in supportCountData)
                {
                    dict[pair.Item1] += pair.Item2.x * pair.Item2.y;
                }
            }
        }

        return dict;
    }

    public OpponentData ConvertToOpponentData(string playerName)
    {
        return new OpponentData()
        {
            PlayerName = playerName,
            Ship = this
        };
    }
    
    protected bool Equals(ShipBuildData other)
    {
        if (!Equals(Main, other.Main))
            return false;
        // One list null and the other not counts as unequal; both null counts as equal.
        if ((Supports == null) != (other.Supports == null))
            return false;
        // Compares the supports pairwise in order, using ShipData equality.
        return Supports?.SequenceEqual(other.Supports) ?? true;
    }

    public override bool Equals(object other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        if (other.GetType() != GetType()) return false;
        return Equals((ShipBuildData) other);
    }

    public override int GetHashCode()
    {
        unchecked {
            // Hashes the Supports contents in order, matching the pairwise comparison in Equals.
            var supportsHash = 0;
            if (Supports != null)
                foreach (var support in Supports)
                    supportsHash = supportsHash * 31 + (support != null ? support.GetHashCode() : 0);
            return (supportsHash * 397) ^ (Main != null ? Main.GetHashCode() : 0);
        }
    }
    
    public void ClearCells()
    {
        Main?.Cells.Clear();
        Supports?.ForEach(x => x.Cells.Clear());
    }

    public bool CheckDataBattleReady()
    {
        if (!Main.CheckDataBattleReady())
            return false;
        if (Supports.IsNullOrEmpty())
            return true;
        
        return Supports.All(x => x.CheckDataBattleReady());
    }
}
