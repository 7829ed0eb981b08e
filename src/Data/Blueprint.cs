/*
 * Describes a ship design as an asset: a width by height grid of module type flags stored
 * row-major, a parallel grid of mod bit masks, and pricing, reward, rating and movement values.
 * BuildCollisionPointList emits a directed unit edge at every filled-to-empty boundary, chains the
 * edges end to start and walks the chain into an outline. The localized getters forward to the
 * database given through SetDatabase, which BlueprintDatabase supplies during its initialization;
 * before that they throw on the null database.
 */
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;
using UnityEngine.Serialization;

namespace Data
{
    public class Blueprint : ScriptableObject
    {
        public int width = 1;
        public int height = 1;
        /// <summary>
        /// Cell (x, y) sits at index x + width * y, so the array needs width * height entries; a
        /// cell is occupied when its value compares greater than Blank.
        /// </summary>
        public ModuleTypes[] grid = new ModuleTypes[1];
        /// <summary>
        /// Indexed like grid; a nonzero value marks a cell with a mod.
        /// </summary>
        public int[] modGrid = new int[1];
        [SerializeField] public ShipVisibility Visibility = ShipVisibility.Shop;

        [SerializeField]
        [FormerlySerializedAs("category")]
        public ShipClass Class = ShipClass.None;

        private BlueprintDatabase _database;
        private Utils.Localization.Localizer _localizer;
        public int version;
        public Blueprint supportShip;
        public int supportShipCount;
        public float baseMovementSpeed;
        public float baseTurnSpeed;
        public int cost;
        [SerializeField] public long SchemeCost;
        public string bpName;
        public string bpDescription;

        [SerializeField]
        [FormerlySerializedAs("fullSpecialDescription")]
        public string SpecialDescription;

        [SerializeField] public Blueprint Parent;
        [SerializeField] public Vector2Int ParentOffset;
        public int requiredLevel;
        public int tier;
        public int repairTime;
        public int minRating;
        public int xpReward;
        public int softReward;
        public int repairCost;
        public int hardCost;
        public int hardReward;
        public int rerollCost;
        public AudioClip engineLoopAudioClip;
        public float sellChance;
        public int durability;
        public int shipAttack;
        public int shipDefense;
        public int ffaPriceExtra;
        [SerializeField] [FormerlySerializedAs("mods")] public List<ModData> Mods = new List<ModData>();
        public List<Vector2> engineGlowPositions = new List<Vector2>();
        public float engineGlowScale = 1.0f;
        public int maxRating = -1;
        public float rankedPoolChance = 0.5f;
        [SerializeField] public Sprite Icon;
        public Vector2 shipGraphicOffset;
        [SerializeField] public int WinStreakReward;

        [SerializeField] public float SupportModPriceMultiplier = 1f;

        public int TotalCellsCount => grid.Count(cell => cell > ModuleTypes.Blank);
        public int ModCellsCount => modGrid.Count(cell => cell != 0);

        /// <summary>
        /// Each flag switches on one channel, so combinations mix: Defensive plus Support gives (1,
        /// 0, 1, 1), and no matching flag gives opaque black.
        /// </summary>
        public static Color GetModuleColor(ModuleTypes typeflags)
        {
            Color ret = new Color(0.0f, 0.0f, 0.0f, 1.0f);
            if ((typeflags & ModuleTypes.Defensive) > 0) ret.r = 1f;
            if ((typeflags & ModuleTypes.Support) > 0) ret.b = 1f;
            if ((typeflags & ModuleTypes.Operational) > 0) ret.g = 1f;
            return ret;
        }

        /// <summary>
        /// Coordinates outside the grid count as empty, so the edge scan can probe one cell past
        /// each border without index errors.
        /// </summary>
        private bool IsValid(int x, int y)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return false;
            return grid[x + (width * y)] > ModuleTypes.Blank;
        }

        /// <summary>
        /// Example for a 1 by 1 grid with its cell occupied: the scan adds (0,0)-&gt;(1,0),
        /// (0,1)-&gt;(0,0), (1,0)-&gt;(1,1) and (1,1)-&gt;(0,1), and the walk yields the corners
        /// (0,0), (1,0), (1,1), (0,1).
        /// </summary>
        public List<Vector2> BuildCollisionPointList()
        {
            const float collisionOffset = 0;

            var edges = new List<EdgeLine>();
            // Starting at -1 tests the empty cells left of column 0 and below row 0, so those
            // borders produce edges; right and top borders come from b and c falling outside.
            for (var y = -1; y < height; y++)
            {
                for (var x = -1; x < width; x++)
                {
                    var a = IsValid(x, y);
                    var b = IsValid(x + 1, y);
                    var c = IsValid(x, y + 1);

                    // Every edge is directed so the occupied cell lies to its left, which makes
                    // each edge's end the next edge's start.
                    if (!a & b) // 0 1
                        edges.Add(new EdgeLine(
                            new Vector2(x + 1 - collisionOffset, y + 1 + collisionOffset),
                            new Vector2(x + 1 - collisionOffset, y - collisionOffset)));

                    if (!a & c)
                        edges.Add(new EdgeLine(
                            new Vector2(x - collisionOffset, y + 1 + collisionOffset),
                            new Vector2(x + 1 - collisionOffset, y + 1 + collisionOffset)));

                    if (a & !b) // 1 0
                        edges.Add(new EdgeLine(
                            new Vector2(x + 1 - collisionOffset, y - collisionOffset),
                            new Vector2(x + 1 - collisionOffset, y + 1 + collisionOffset)));

                    if (a & !c)
                        edges.Add(new EdgeLine(
                            new Vector2(x + 1 - collisionOffset, y + 1 + collisionOffset),
                            new Vector2(x - collisionOffset, y + 1 + collisionOffset)));
                }
            }

            // Each edge takes as next the last edge in the list whose start equals its end; every
            // pair is compared.
            foreach (var edge in edges)
            {
                foreach (var edge1 in edges)
                {
                    if (edge.end == edge1.start)
                        edge.next = edge1;
                }
            }

            var points = new List<Vector2>();
            // A grid with no occupied cell yields no edges and this index throws. Only the chain
            // through edges[0] is walked, until it returns to edges[0] or an edge has no next.
            var cur = edges[0];
            while (cur != null)
            {
                points.Add(cur.start);
                cur = cur.next;
                if (cur == edges[0])
                    break;
            }

            // Removes middle points of straight runs: consecutive steps in one direction have a
            // dot product of at least 1, a corner gives 0. Example: (0,0), (1,0), (2,0) gives 1,
            // so (1,0) goes and a-- retests from the same start.
            for (var a = 0; a < points.Count; a++)
            {
                if (a >= points.Count - 2) continue;
                var a1 = points[a];
                var b = points[a + 1];
                var c = points[a + 2];
                var dot = Vector2.Dot(b - a1, c - b);
                if (dot >= 1.0f)
                {
                    points.Remove(b);
                    a--;
                }
            }

            return points;
        }

        /// <summary>
        /// Pairs the fewest occupied cells in any row with the height: rows with 3 and 1 give (1,
        /// height), and zero rows leave int.MaxValue.
        /// </summary>
        internal IntVector2 GetMinSize()
        {
            var min = int.MaxValue;
            for (var j = 0; j < height; j++)
            {
                var count = 0;
                for (var i = 0; i < width; i++)
                {
                    if (grid[i + j * width] > ModuleTypes.Blank)
                    {
                        count++;
                    }
                }

                if (count < min)
                {
                    min = count;
                }
            }

            return new IntVector2(min, height);
        }

        /// <summary>
        /// Returns the highest set bit of the cell's mask, so 4 gives 2 and a cell without a mod
        /// gives -1.
        /// </summary>
        public int GetCellModIndex(IntVector2 pos)
        {
            return modGrid[pos.x + pos.y * width].FloorLog2();
        }

        public void SetDatabase(BlueprintDatabase database)
        {
            _database = database;
        }

        public string GetLocalizedBaseName()
        {
            return _database.LocalizedBaseName(this);
        }

        public string GetLocalizedFullName(string delimiter = " ")
        {
            return _database.LocalizedFullName(this, delimiter);
        }

        public string GetLocalizedClassName(bool colorize = false)
        {
            return _database.LocalizedClassName(Class, colorize);
        }

        public string GetLocalizedSpecialDescription()
        {
            return _database.LocalizedSpecialDescription(this);
        }

        public bool IsSpecial => Visibility == ShipVisibility.Special;

        public class EdgeLine
        {
            public EdgeLine next;
            public Vector2 start;
            public Vector2 end;

            public EdgeLine(Vector2 start, Vector2 end)
            {
                this.start = start;
                this.end = end;
            }
        }
    }
}
