/*
 * Shows a module's footprint as a "W x H" label and as a grid of square icon copies laid out
 * inside a fixed area. Cell size comes from the area minus the grid spacing, divided by the larger
 * of the two dimensions.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.ModuleInfo
{
    public class ModuleSizePanel : MonoBehaviour
    {
        [SerializeField]
        private Image _sizeIcon;
        [SerializeField]
        private GridLayoutGroup _grid;
        [SerializeField]
        private Text _valueLabel;
        [SerializeField]
        private Vector2 _gridSize;
        [SerializeField]
        private Vector2 _singleIconSize;

        public void SetSize(int width, int height)
        {
            UpdateValuePanel(width, height);
            UpdateGrid(width, height);
        }

        private void UpdateValuePanel(int width, int height)
        {
            // The label is updated even when the grid is left untouched for invalid sizes.
            _valueLabel.text = $"{width} x {height}";
        }

        private void UpdateGrid(int width, int height)
        {
            // Zero or negative sizes leave the grid as it is.
            if (width <= 0 || height <= 0)
            {
                return;
            }

            // Fixed column count, so the GridLayoutGroup wraps the icons into width columns and
            // height rows.
            _grid.constraintCount = width;
            // A 1x1 module uses its own icon size instead of the computed one.
            if (width == 1 && height == 1)
            {
                _grid.cellSize = _singleIconSize;
                FillGrid(1);
                return;
            }

            // Gaps sit only between cells, so n cells have n - 1 gaps.
            var widthSpacing = (width - 1) * _grid.spacing.x;
            var heightSpacing = (height - 1) * _grid.spacing.y;
            var widthRemain = _gridSize.x - widthSpacing;
            var heightRemain = _gridSize.y - heightSpacing;

            // Too many gaps to fit in the area leaves the grid unchanged.
            if (widthRemain < 0 || heightRemain < 0)
            {
                return;
            }

            Vector2 cellSize;
            // The larger dimension sets the square cell size; for example, width 3, height 2,
            // spacing 10 and an area of 200x150 give 180 / 3 = 60, so cells are 60x60.
            if (width > height)
            {
                var iconSize = widthRemain / width;
                cellSize = new Vector2(iconSize, iconSize);
            }
            else
            {
                var iconSize = heightRemain / height;
                cellSize = new Vector2(iconSize, iconSize);
            }

            // Cells smaller than one unit are not drawn.
            if (cellSize.x < 1 || cellSize.y < 1)
            {
                return;
            }

            _grid.cellSize = cellSize;
            FillGrid(width * height);
        }

        private void FillGrid(int cellsAmount)
        {
            for (var i = 0; i < cellsAmount; i++)
            {
                // Each copy is parented under the grid, so the layout group positions it.
                Instantiate(_sizeIcon, _grid.transform);
            }
        }
    }
}
