/*
 * Shows a cost value and hides the whole panel when the cost is exactly zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Panels
{
    public class CostPanel : MonoBehaviour
    {
        [SerializeField]
        private Text _costLabel;
        
        public void SetCost(long cost)
        {
            _costLabel.text = $"{cost}";
            // Only zero hides the panel; negative values stay visible.
            gameObject.SetActive(cost != 0);
        }
    }
}
