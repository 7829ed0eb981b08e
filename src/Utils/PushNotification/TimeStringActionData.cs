/*
 * Serializable inspector entry for one timed notification: a delay in seconds, a text key, and an
 * action-name key that subclasses pass as the title. The title is then localized at registration.
 */
using System;
using UnityEngine;

namespace Utils.PushNotification
{
    [Serializable]
    public class TimeStringActionData
    {
        [SerializeField] private int _timeData;
        [SerializeField] private string _textStringId;
        [SerializeField] private string _actionNameStringId;

        public int TimeData
        {
            get => _timeData;
            set => _timeData = value;
        }

        public string TextStringId
        {
            get => _textStringId;
            set => _textStringId = value;
        }

        public string ActionNameStringId
        {
            get => _actionNameStringId;
            set => _actionNameStringId = value;
        }

        public TimeStringActionData()
        {
        }
    }
}
