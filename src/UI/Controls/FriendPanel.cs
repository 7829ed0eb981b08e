/*
 * One row in a friend list. SetFriendData fills in the friend's name and a localized invite label
 * and re-enables the button. A click asks the VK wrapper to invite that friend, and the button is
 * disabled when the wrapper's callback runs.
 */
using Data;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Utils.Wrappers;
using Zenject;

namespace UI.Controls
{
    public class FriendPanel : MonoBehaviour
    {
        [SerializeField]
        private Button _inviteButton;

        [SerializeField]
        private Text _buttonText;

        [SerializeField]
        private Text _name;
        
        [Inject]
        private PopupManager _popupManager;

        [Inject]
        private Localizer _localizer;
        
        [Inject]
        private VKWrapper _vkWrapper;
        
        private FriendVKData _friendVkData;

        /// <summary>
        /// Must be called before the button is clicked, since OnClick reads the stored friend's Id.
        /// </summary>
        public void SetFriendData(FriendVKData friendVkData)
        {
            _friendVkData = friendVkData;
            _name.text = friendVkData.GetFullName();
            _buttonText.text = _localizer.Convert("%INVITE_FRIEND%");
            _inviteButton.interactable = true;
        }

        private void Start()
        {
            _inviteButton.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            _vkWrapper.InviteFriend(_friendVkData.Id, () => _inviteButton.interactable = false);
        }
    }
}
