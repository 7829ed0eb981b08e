/*
 * Holds the cell-match predicate and random source that concrete strategies use when their Find
 * searches a 2D grid of ship cells outward from a start position.
 */
using UnityEngine;

namespace GridSearch
{
    public abstract class AbstractGridSearchStrategy<T> : IGridSearchStrategy<T> where T : class, IShipCell
    {
        public CellMatchDelegate<T> CellMatchDelegate { get; set; }
        protected IRandom Random { get; }

        /// <summary>
        /// With no arguments, the predicate matches cells that are not empty, and a new UnityRandom
        /// is used.
        /// </summary>
        protected AbstractGridSearchStrategy() : this(cell => !cell.IsEmpty)
        {

        }

        /// <summary>
        /// When only a random source is given, the default predicate is the reverse: it matches
        /// empty cells.
        /// </summary>
        protected AbstractGridSearchStrategy(IRandom random) : this(cell => cell.IsEmpty, random)
        {

        }

        protected AbstractGridSearchStrategy(CellMatchDelegate<T> cellMatchDelegate) : this(cellMatchDelegate, new UnityRandom())
        {

        }

        protected AbstractGridSearchStrategy(CellMatchDelegate<T> cellMatchDelegate, IRandom random)
        {
            CellMatchDelegate = cellMatchDelegate;
            Random = random;
        }

        public abstract T Find(T[,] grid, int startX, int startY);
    }
}
