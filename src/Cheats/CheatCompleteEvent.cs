/*
 * Event carrying a cheat's outcome: a success flag and a message, both fixed at construction.
 */
namespace Cheats
{
    public class CheatCompleteEvent : EventManager.IEvent
    {
        public string Message { get; }
        public bool IsSuccess { get; }

        public CheatCompleteEvent(bool isSuccess, string message)
        {
            IsSuccess = isSuccess;
            Message = message;
        }
    }
}
