/*
 * One page of the cheat panel: a grid that takes cheat elements as children through AddElement and
 * is shown or hidden through SetActive. Setting TabType renames the GameObject and sets the grid's
 * constraint count from the column flags.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Cheats
{
    [RequireComponent(typeof(GridLayoutGroup))]
    public class CheatTab : MonoBehaviour
    {
        public CheatTabType TabType
        {
            get => _tabType;
            set
            {
                _tabType = value;
                name = $"{_tabType}Tab";

                var columnCount = 1;
                // DoubleColumn is checked first, so a value carrying both column flags gets 2. A
                // value with neither flag gets 1.
                if (value.HasFlag(CheatTabType.DoubleColumn))
                {
                    columnCount = 2;
                }
                else if (value.HasFlag(CheatTabType.TripleColumn))
                {
                    columnCount = 3;
                }

                GetComponent<GridLayoutGroup>().constraintCount = columnCount;
            }
        }
        
        private RectTransform Transform => _transform ?? (_transform = GetComponent<RectTransform>());
        
        [SerializeField] private CheatTabType _tabType;

        private RectTransform _transform;

        public void AddElement(CheatElement element)
        {
            element.SetParent(Transform);
        }

        public void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }
    }
}
