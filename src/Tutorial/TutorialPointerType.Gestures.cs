/*
 * Gestures a tutorial pointer can show: plain, click, hold, or a swipe in one of four directions.
 */
namespace Tutorial
{
	public enum TutorialPointerType
	{
		Simple,
		Click,
		Hold,
		LeftSwipe,
		RightSwipe,
		UpSwipe,
		DownSwipe,
	}
}
