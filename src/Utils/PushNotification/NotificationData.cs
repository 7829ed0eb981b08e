/*
 * Serializable description of one local notification: id, delay in seconds, title and message.
 * FormerlySerializedAs lets data saved under the listed names load into these fields. Note that
 * the serialized title maps from the "actionName" name.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Utils.PushNotification
{
    [Serializable]
    public class NotificationData
    {
        [SerializeField] [FormerlySerializedAs("id")]private int _id;
        [SerializeField] [FormerlySerializedAs("releaseTimeInSeconds")]private int _delay;
        [SerializeField] [FormerlySerializedAs("actionName")]private string _title;
        [SerializeField] [FormerlySerializedAs("text")] private string _message;

        public int Id => _id;
        public int Delay => _delay;
        public string Title => _title;
        public string Message => _message;

        /// <summary>
        /// The message comes before the title here, so callers passing an action name third are
        /// setting the title.
        /// </summary>
        public NotificationData(int id, string message, string title, int delay)
        {
            _id = id;
            _message = message;
            _title = title;
            _delay = delay;
        }

        /// <summary>
        /// Gives empty strings rather than nulls, so text operations on a default instance do not
        /// throw.
        /// </summary>
        public NotificationData()
        {
            _id = 0;
            _message = string.Empty;
            _title = string.Empty;
            _delay = 0;
        }

        public override string ToString() => $"{nameof(Id)}: {Id}, {nameof(Message)}: {Message}, {nameof(Title)}: {Title}, {nameof(Delay)}: {Delay}";
    }
}
