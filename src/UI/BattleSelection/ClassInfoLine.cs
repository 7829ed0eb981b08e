/*
 * Text cell that shows red for warnings and otherwise the text color cached in Awake; the white
 * default applies only if Init runs before Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI.BattleSelection
{
    public class ClassInfoLine : MonoBehaviour
    {
        [SerializeField] private Text _text;
        private Color _activeColor = Color.white;

        private void Awake()
        {
            _activeColor = _text.color;
        }

        public void Init(string text, bool warning = false)
        {
            _text.color = warning ? Color.red : _activeColor;
            _text.text = text;
        }
    }
}
