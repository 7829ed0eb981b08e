/*
 * Seconds per minute, hour and day as int constants: 60, 3600, 86400.
 */
namespace Utils
{
    public static class TimeInSeconds
    {
        public const int MINUTE = 60;
        public const int HOUR = 60 * MINUTE;
        public const int DAY = 24 * HOUR;
    }
}
