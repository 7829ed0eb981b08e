/*
 * Strategy that finds a cell in a grid of reference-type ship cells, starting from a given x and
 * y.
 */
namespace GridSearch
{
    public interface IGridSearchStrategy<T> where T : class, IShipCell
    {
        T Find(T[,] grid, int startX, int startY);
    }
}
