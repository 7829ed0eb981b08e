/*
 * Predicate telling whether a cell matches; it is contravariant in the cell type.
 */
namespace GridSearch
{
    public delegate bool CellMatchDelegate<in T>(T cell);
}
