/*
 * Pairs a tutorial id with a component reference, both set in the inspector and exposed read-only.
 */
using UnityEngine;

namespace Tutorial
{
    public class TutorialComponentRef : MonoBehaviour
    {
        [SerializeField] private string _tutorialId;
        [SerializeField] private MonoBehaviour _value;

        public string TutorialId => _tutorialId;
        public MonoBehaviour Value => _value;
    }
}
