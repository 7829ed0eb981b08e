/*
 * Resizes the cells of the attached GridLayoutGroup so that a fixed column count (or row count)
 * fills the grid's rect, in edit mode as well as play mode. On enable it starts a coroutine that
 * waits for the end of the frame, so the layout rect is current, and then recomputes cellSize.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Cheats
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(GridLayoutGroup))]
    public class CheatGridLayoutFix : MonoBehaviour
    {
        [SerializeField] private bool _stretchWidth = true;
        [SerializeField] private bool _stretchHeight;

        private int _tempWidth;
        private int _tempHeight;

        private void OnEnable()
        {
            ReInit();
        }

        private IEnumerator Init()
        {
            yield return new WaitForEndOfFrame();
            
            _tempWidth = Screen.width;
            _tempHeight = Screen.height;
            var layout = GetComponent<GridLayoutGroup>();
            var gridSize = layout.GetComponent<RectTransform>().rect.size;

            if (_stretchWidth && layout.constraint == GridLayoutGroup.Constraint.FixedColumnCount)
            {
                // Example: a width of 500, horizontal padding of 20, spacing of 10 and 3 columns
                // give (500 - 20 - 2*10) / 3 ≈ 153.3 per cell.
                gridSize.x -= layout.padding.horizontal;
                gridSize.x -= (layout.constraintCount - 1) * layout.spacing.x;
                gridSize.x /= layout.constraintCount;
            }
            else
            {
                // On an axis that is not stretched, the existing cell size is kept.
                gridSize.x = layout.cellSize.x;
            }

            if (_stretchHeight && layout.constraint == GridLayoutGroup.Constraint.FixedRowCount)
            {
                gridSize.y -= layout.padding.vertical;
                gridSize.y -= (layout.constraintCount - 1) * layout.spacing.y;
                gridSize.y /= layout.constraintCount;
            }
            else
            {
                gridSize.y = layout.cellSize.y;
            }

            layout.cellSize = gridSize;
        }

        private void ReInit()
        {
            StartCoroutine(Init());
        }
    }
}
