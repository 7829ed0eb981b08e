using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the friends leaderboard: the friend's nickname and rating.
/// </summary>
public class FriendsLeaderboardRow : MonoBehaviour
{
    [SerializeField] private Text _nicknameText = null;
    [SerializeField] private Text _ratingText = null;

    public void Setup(FriendData friend)
    {
        if (_nicknameText != null)
        {
            _nicknameText.text = friend.Nickname;
        }
        if (_ratingText != null)
        {
            _ratingText.text = friend.Rating.ToString();
        }
    }
}
