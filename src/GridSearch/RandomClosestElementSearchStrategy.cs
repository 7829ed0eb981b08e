/*
 * Finds a cell that satisfies the inherited predicate and is as close as possible to a start
 * position in Manhattan distance. The start cell is checked first. If it does not match, the
 * search walks diamond-shaped rings of growing radius, gathers every matching cell on the ring,
 * and returns a random one through the inherited IRandom. Null is returned when no cell in the
 * grid matches.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

namespace GridSearch
{
    public sealed class RandomClosestElementSearchStrategy<T> : AbstractGridSearchStrategy<T> where T : class, IShipCell
    {
        public RandomClosestElementSearchStrategy()
        {

        }

        public RandomClosestElementSearchStrategy(IRandom random) : base(random)
        {

        }

        public RandomClosestElementSearchStrategy(CellMatchDelegate<T> cellMatchDelegate) : base(cellMatchDelegate)
        {

        }

        public RandomClosestElementSearchStrategy(CellMatchDelegate<T> cellMatchDelegate, IRandom random) : base(cellMatchDelegate, random)
        {

        }

        public override T Find(T[,] grid, int startX, int startY)
        {
            // The start position must lie inside the grid, otherwise the array indexer throws
            // before the search begins.
            var startGridElement = grid[startX, startY];
            if (CellMatchDelegate(startGridElement))
            {
                return startGridElement;
            }

            var foundElements = new List<T>();
            var maxX = grid.GetLength(0) - 1;
            var maxY = grid.GetLength(1) - 1;

            var distanceLeft = startX;
            var distanceRight = maxX - startX;
            var distanceBottom = startY;
            var distanceUp = maxY - startY;

            // The largest ring needed is the distance to the farthest corner. Example: in a 5x4
            // grid (maxX 4, maxY 3) starting at (1,1), the corner sums are 2, 3, 4 and 5, so rings
            // 1 to 5 are searched and ring 5 reaches corner (4,3).
            var maxDist = Mathf.Max(distanceLeft + distanceBottom, distanceLeft + distanceUp, distanceRight + distanceBottom, distanceRight + distanceUp);

            for (var radius = 1; radius <= maxDist; radius++)
            {
                for (var xOffset = -radius; xOffset <= radius; xOffset++)
                {
                    var x = startX + xOffset;
                    if (x < 0 || x > maxX)
                    {
                        continue;
                    }

                    // This gives radius minus |xOffset|, so each x column yields at most two cells
                    // on the ring. Example: at radius 2 and xOffset -1, yOffset is 1, and cells
                    // (startX-1, startY+1) and (startX-1, startY-1) are tested.
                    var yOffset = xOffset > 0 ? radius - xOffset : radius + xOffset;

                    var y = startY + yOffset;
                    if (y >= 0 && y <= maxY)
                    {
                        var nextCell = grid[x, y];
                        if (CellMatchDelegate(nextCell))
                        {
                            foundElements.Add(nextCell);
                        }
                    }

                    // At xOffset = ±radius the ring has a single cell on the start row, so the
                    // mirrored check is skipped to keep that cell from being added twice.
                    if (yOffset == 0)
                    {
                        continue;
                    }

                    y = startY - yOffset;
                    if (y >= 0 && y <= maxY)
                    {
                        var nextCell = grid[x, y];
                        if (CellMatchDelegate(nextCell))
                        {
                            foundElements.Add(nextCell);
                        }
                    }
                }

                // Matches are only compared within one ring, so a match on a nearer ring always
                // wins over one on a farther ring.
                if (foundElements.Count > 0)
                {
                    return foundElements.GetRandomItem(Random);
                }

                foundElements.Clear();
            }

            return null;
        }
    }
}
