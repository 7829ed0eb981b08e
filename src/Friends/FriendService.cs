/*
 * Works out the friend-based hard-currency reward and sends the claim request to the server.
 * SetFriends replaces the whole friends list, and the reward properties read that list.
 */
using System;
using System.Collections.Generic;
using Server;
using Server.Request;
using Data;

namespace Friends
{
	public class FriendService
	{
		private readonly ServerManager _serverManager;
		private readonly Settings _settings;
		private readonly PlayerData _player;

		public List<FriendData> Friends { get; private set; } = new List<FriendData>();

		public FriendService(ServerManager serverManager, Settings settings, PlayerData player)
		{
			_serverManager = serverManager;
			_settings = settings;
			_player = player;
		}

		/// <summary>
		/// Counts the player as one extra entry and caps the result at player level. For example, 3
		/// friends at level 2 gives min(2, 4) = 2, so HardReward is 2 × ClaimHardPerFriend.
		/// </summary>
		public int RewardingFriends => Math.Min(MaxRewardingFriends, Friends.Count + 1);
		public int HardReward => RewardingFriends * _settings.ClaimHardPerFriend;
		public int MaxRewardingFriends => _player.PlayerLevel;

		public void CollectRewards()
		{
			_serverManager.Send(new CollectRewardForFriendsRequest(RewardingFriends));
		}

		public void SetFriends(List<FriendData> friends)
		{
			Friends = friends;
		}
	}
}
