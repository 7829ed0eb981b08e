/*
 * Pointer overlay whose type, set in the inspector, lets TutorialManager match it to pointer
 * settings.
 */
using UnityEngine;

namespace Tutorial
{
    [RequireComponent(typeof(CanvasGroup))]
    public class TutorialPointer : AbstractTutorialPointer<TutorialPointerSettings>
    {
        [SerializeField] private TutorialPointerType _type;

        public TutorialPointerType Type { get { return _type; } }
    }
}
