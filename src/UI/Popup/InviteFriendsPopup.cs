/*
 * Lists the player's VK friends as plates filtered by name, and closes at once unless VK is logged
 * in and the friend service has a friend list. The friend list is fetched from VK while the
 * loading popup is shown, and the first filter pass runs when it arrives. SearchFriend also runs
 * from the UI and reuses existing plate objects before instantiating new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Events;
using Friends;
using JetBrains.Annotations;
using UI.Controls;
using UnityEngine;
using UnityEngine.UI;
using Utils.Wrappers;
using Zenject;

namespace UI.Popup
{
    public class InviteFriendsPopup : Popup
    {
        private const int MaxCountOfFriendPlates = 50;

        [SerializeField] private Transform _friendPlatePrefab;

        [SerializeField] private Transform _friendPlatesRoot;

        [SerializeField] private InputField _nameInputField;

        [Inject] private FriendService _friendService;

        [Inject] private DiContainer _instantiator;

        [Inject] private PopupManager _popupManager;

        [Inject] private readonly VKWrapper _vkWrapper;

        private string _namesFilter;

        private com.calroRix.VkUnityPlugin.VKList<FriendVKData> _friendData;

        private void Start()
        {
            // Close does not return, so the method returns itself when the user is not logged in
            // or has no friends list.
            if (!_vkWrapper.IsLoggedIn)
            {
                Close();
                return;
            }

            if (_friendService.Friends == null)
            {
                Close();
                return;
            }

            FetchFriendsFromVk();
        }

        [UsedImplicitly]
        public void SearchFriend()
        {
            // Searches typed before the VK answer arrives are ignored.
            if (_friendData == null)
                return;

            _namesFilter = _nameInputField.text.ToLower();

            var unusedTransforms = new List<Transform>();

            // Every plate is hidden first and collected for reuse, so plates left unused after
            // filtering stay hidden instead of being destroyed.
            foreach (Transform trans in _friendPlatesRoot)
            {
                trans.gameObject.SetActive(false);
                unusedTransforms.Add(trans);
            }

            int index = 0;

            foreach (var item in _friendData.items)
            {
                var fullName = item.GetFullName().ToLower();

                // Matching is a case-insensitive substring test on the full name, and an empty
                // filter matches every friend.
                if (string.IsNullOrEmpty(_namesFilter) || fullName.Contains(_namesFilter))
                {
                    FriendPanel panel;
                    // A new plate is created only when no hidden plate is left to reuse.
                    if (unusedTransforms.Count == 0)
                    {
                        panel = _instantiator.InstantiatePrefabForComponent<FriendPanel>(_friendPlatePrefab);
                        panel.transform.SetParent(_friendPlatesRoot, false);
                    }
                    else
                    {
                        panel = unusedTransforms.First().GetComponent<FriendPanel>();
                        unusedTransforms.Remove(panel.transform);
                    }

                    panel.SetFriendData(item);
                    panel.gameObject.SetActive(true);
                    index++;

                    // At most 50 plates are shown; with 120 friends and an empty filter only the
                    // first 50 appear, and a later search with 3 matches reuses 3 plates while the
                    // other 47 stay hidden.
                    if (index == MaxCountOfFriendPlates)
                        break;
                }
            }
        }

        private void FetchFriendsFromVk()
        {
            _popupManager.ShowLoadPopup();
            _vkWrapper.GetFriends(friends =>
            {
                _friendData = friends;
                SearchFriend();
                _popupManager.HideLoadPopup();
            });
        }
    }
}
