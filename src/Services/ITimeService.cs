/*
 * Time constants plus a source of real time since startup, in seconds.
 */
namespace Services
{
	public static class TimeConsts
	{
		/// <summary>
		/// 24 hours × 60 minutes × 60 seconds = 86400.
		/// </summary>
		public const int SecondsInDay = 86400;
	}

	public interface ITimeService
	{
		float RealtimeSinceStartup { get; }
	}
}
