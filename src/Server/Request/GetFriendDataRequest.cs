/*
 * Sends the pending friends list as compact JSON along with the login network, and replaces the
 * friend service's list with the friend data returned; errors are ignored.
 */
using System.Collections.Generic;
using Friends;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Server.Request
{
    public class GetFriendDataRequest : BaseRequest
    {
        [Inject] private FriendService _friendService;

        public override string UrlExtension
        {
            get { return "GetFriendData"; }
        }

        public GetFriendDataRequest(LoginType loginType, List<string> pendingFriends)
        {
            Parameters["friendJson"] = Serializer.CustomSerializer.Serialize(pendingFriends, Formatting.None, true);
            // Any login type other than Vkontakte is sent as facebook.
            Parameters["loginType"] = loginType == LoginType.Vkontakte ? "vkontakte" : "facebook";
        }

        public override void OnComplete(string result)
        {
            var newFriends = Deserialize<List<FriendData>>(result);
            _friendService.SetFriends(newFriends);
        }

        public override void OnError(string error)
        {
            
        }
    }
}
