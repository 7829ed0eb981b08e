/*
 * Shows a friends-claim marker only while the friends claim is not locked and the first-time flow
 * is completed. Claim availability, flow state changes and player level changes all re-evaluate
 * both conditions through Refresh. The subscriptions span Awake to OnDestroy, so the marker can
 * reappear after being hidden.
 */
using Data;
using Events;
using UnityEngine;
using Utils;

namespace UI.Icons
{
    public class FriendsClaimAvailableIcon : MonoBehaviour
    {
        private void Awake()
        {
            EventManager.Attach<FriendsClaimAvailableEvent>(OnFriendsClaimAvailable);
            FirstTimeFlow.Instance.StateChanged += OnTutorialStateChanged;
            PlayerData.Instance.PlayerLevelChanged += PlayerLevelChanged;
        }

        private void PlayerLevelChanged()
        {
            Refresh();
        }

        private void OnTutorialStateChanged(FlowState state)
        {
            Refresh();
        }

        private void Start()
        {
            Refresh();
        }

        private void OnDestroy()
        {
            EventManager.Detach<FriendsClaimAvailableEvent>(OnFriendsClaimAvailable);
            FirstTimeFlow.Instance.StateChanged -= OnTutorialStateChanged;
            PlayerData.Instance.PlayerLevelChanged -= PlayerLevelChanged;
        }

        private void OnFriendsClaimAvailable(FriendsClaimAvailableEvent friendsClaimAvailableEvent)
        {
            Refresh();
        }

        private void Refresh()
        {
            gameObject.SetActive(Monitors.FriendsClaimMonitor.ClaimLocked is false &&
                                 FirstTimeFlow.Instance.IsCompleted());
        }
    }
}
