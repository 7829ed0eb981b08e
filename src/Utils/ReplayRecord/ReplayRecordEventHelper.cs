/*
 * Announces a recording start as soon as its object awakes, arming ReplayRecordController.
 */
using UnityEngine;

namespace Utils.ReplayRecord
{
    public class ReplayRecordEventHelper : MonoBehaviour
    {
        private void Awake()
        {
            EventManager.Send(new ReplayRecordController.OnRecordStartEvent());
        }
    }
}
