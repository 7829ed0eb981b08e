/*
 * Writes one string into two Text components, a main one and a highlight one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.Labels
{
    public class HighLightedLabel: MonoBehaviour
    {
        [SerializeField] private Text _main;
        [SerializeField] private Text _highlight;

        public void SetText(string text)
        {
            _main.text = text;
            _highlight.text = text;
        }
    }
}
