/*
 * Marks a scene object as the pointer target for a tutorial id and carries the pointer settings to
 * use there.
 */
using UnityEngine;

namespace Tutorial
{
    public class TutorialPointerPlaceholder : MonoBehaviour
    {
        [SerializeField] private string _tutorialId;
        [SerializeField] private TutorialPointerSettings _pointerSettings;

        public string TutorialId => _tutorialId;
        public TutorialPointerSettings PointerSettings => _pointerSettings;
    }
}
