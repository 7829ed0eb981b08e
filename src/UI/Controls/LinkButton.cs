/*
 * Opens the serialized _link with Application.OpenURL each time the attached button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class LinkButton : MonoBehaviour
    {
        /// <summary>
        /// Set in the inspector and passed to OpenURL unchanged, with no checks.
        /// </summary>
        [SerializeField]
        private string _link;

        [Inject]
        private ServerManager _serverManager;

        private Button _thisButton;

        private void Awake()
        {
            _thisButton = GetComponent<Button>();
            _thisButton.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            Application.OpenURL(_link);
        }
    }
}
