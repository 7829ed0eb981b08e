/*
 * Opens a fixed external web page in the system browser when the attached button is clicked.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Application = UnityEngine.Application;

namespace UI.Controls
{
    [RequireComponent(typeof(Button))]
    public class FBGroupButton : MonoBehaviour
    {
        [Inject] private ServerManager _serverManager;

        private Button _thisButton;

        private const string FbGroupUrl = "https://www.facebook.com/ExampleGamePage/";

        private void Awake()
        {
            _thisButton = GetComponent<Button>();
            _thisButton.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            Application.OpenURL(FbGroupUrl);
        }
    }
}
