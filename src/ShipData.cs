/*
 * Holds one ship's saved layout (blueprint name, mod bitmask, format version and placed cells) and
 * serialises it to JSON in that order. Equality and hashing cover the blueprint, the mask and the
 * cells. CheckDataBattleReady checks the layout against the blueprint from the database. It needs
 * a power generator, a gun and an engine, and every module must sit on cells that allow its type
 * without overlap. Every usable cell of the blueprint must also be filled.
 */
using System;
using System.Collections.Generic;
using Data;
using Extensions;
using Newtonsoft.Json;
using ShipBuilding.Modules;

public class ShipData : IEquatable<ShipData>
{
    /// <summary>
    /// Value written into the working grid for each cell a module covers, so later checks can spot
    /// overlaps and unfilled cells.
    /// </summary>
    const byte OccupiedCell = 120;

    [JsonProperty("blueprint", Order = 0)]
    public string Blueprint { get; }

    /// <summary>
    /// The mask and the version are left out of JSON when they hold default values.
    /// </summary>
    [JsonProperty("modMask", Order = 1, DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
    public int ModMask { get; set; }

    [JsonProperty("version", Order = 2, DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
    public string Version { get; set; }

    [JsonProperty("cells", Order = 3, DefaultValueHandling = DefaultValueHandling.Populate, NullValueHandling = NullValueHandling.Ignore)]
    public List<CellData> Cells { get; }

    public ShipData(string blueprint, int modMask = 0, string version = "2-0", List<CellData> cells = null)
    {
        Blueprint = blueprint;
        ModMask = modMask;
        Version = version;
        // Cells is never null after construction; a null argument gives an empty list.
        Cells = cells ?? new List<CellData>();
    }

    public bool Equals(ShipData other)
    {
        if (other is null) return false;
        if (ReferenceEquals(this, other)) return true;
        // Version is not compared, and GetHashCode leaves it out as well.
        if (!string.Equals(Blueprint, other.Blueprint) || ModMask != other.ModMask) return false;
        if (ReferenceEquals(Cells, other.Cells)) return true;
        if (Cells == null || other.Cells == null || Cells.Count != other.Cells.Count) return false;

        for (var i = 0; i < Cells.Count; i++)
        {
            // Cells are compared pairwise in order, so the same cells in a different order are
            // unequal.
            if (!Cells[i].Equals((object)other.Cells[i])) return false;
        }
        return true;
    }

    public override bool Equals(object obj)
    {
        if (obj is null) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((ShipData)obj);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = (Blueprint != null ? Blueprint.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ ModMask;
            // Uses the Cells count only, so equal cell lists give equal hash codes.
            hashCode = (hashCode * 397) ^ (Cells != null ? Cells.Count : 0);
            return hashCode;
        }
    }

    public static bool operator ==(ShipData d1, ShipData d2)
    {
        // Two nulls are equal; a null and a non-null are not.
        if (d1 is null) return d2 is null;
        return d1.Equals(d2);
    }

    public static bool operator !=(ShipData d1, ShipData d2) => !(d1 == d2);

    public bool CheckDataBattleReady()
    {
        if (Blueprint.IsNullOrEmpty() || Cells.IsNullOrEmpty())
            return false;

        var modDb = ModuleDatabase.Instance;
        var blueprint = Data.BlueprintDatabase.Instance.GetBlueprint(Blueprint);
        var width = blueprint.width;
        var height = blueprint.height;
        // Working copy of the usable blueprint grid, indexed [x, y].
        var tempField = new byte[width, height];
        var modDiff = blueprint.modGrid;
        var grid = blueprint.grid;
        var hasGenerator = false;
        var hasGun = false;
        var hasEngine = false;
        
        foreach (var cell in Cells)
        {
            var m = cell.Module;
            if (!cell.Module.IsNullOrEmpty())
            {
                if (!hasGenerator && modDb.IsPowerGenerator(m))
                    hasGenerator = true;
                if (!hasGun && modDb.IsGun(m))
                    hasGun = true;
                if (!hasEngine && modDb.IsEngine(m))
                    hasEngine = true;
            }
        }

        if (!hasEngine || !hasGun || !hasGenerator)
        {
            return false;
        }

        // calculate mod for shipscheme data
        for (var x = 0; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                // Blueprint arrays are row-major: with width 5, x = 2 and y = 1 map to index 7.
                var pos = x + y * width;
                if (modDiff[pos] == 0 || (modDiff[pos] & ModMask) > 0) // if 0 or belongs to mod
                    tempField[x, y] = (byte)grid[pos];
            }
        }

        for (var i = 0; i < Cells.Count; i++)
        {
            var cell = Cells[i];
            var module = modDb.GetModulePrefab(cell.Module);
            var endX = cell.X + module.Size.x;
            var endY = cell.Y + module.Size.y;
            for (var x = cell.X; x < endX; x++)
            {
                for (var y = cell.Y; y < endY; y++)
                {
                    // Fails when a covered cell does not allow this module's type bits, which
                    // includes cells left at 0 because they lie outside the active mods.
                    if ((tempField[x, y] & (short)module.ModuleType) <= 0)
                        return false;
                    if (tempField[x, y] == OccupiedCell)
                        return false;
                    tempField[x, y] = OccupiedCell;
                }
            }
        }

        // Any usable cell still uncovered means the layout leaves gaps, so the ship is not ready.
        for (var x = 0; x < width; x++)
        {
            for (var y = 0; y < height; y++)
            {
                if (tempField[x, y] > 0 && tempField[x, y] != OccupiedCell)
                    return false;
            }
        }
        return true;
    }
}
