/*
 * Marks a scene object as the highlight target for a tutorial id and carries the highlight
 * settings to use there.
 */
using UnityEngine;

namespace Tutorial
{
    public class TutorialHighlightPlaceholder : MonoBehaviour
    {
        [SerializeField] private string _tutorialId;
        [SerializeField] private TutorialHighlightSettings _pointerSettings;

        public string TutorialId => _tutorialId;
        public TutorialHighlightSettings PointerSettings => _pointerSettings;
    }
}
