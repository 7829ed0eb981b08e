/*
 * A placeholder tech-tree cell that shows a level number when the level is positive and hides the
 * label otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.TechTree {
    public class EmptyTechTreeButton : MonoBehaviour {
        [SerializeField] private Text _levelText = null;

        internal void SetLevel(int level) {
            // Zero and negative levels, such as the -1 used for padding cells, hide the label for
            // good, since nothing here re-activates it.
            if (level > 0) {
                _levelText.text = level.ToString();
            }
            else {
                HideLevel();
            }
        }

        internal void HideLevel() {
            _levelText.gameObject.SetActive(false);
        }
    }
}
