/*
 * Shapes a tutorial highlight can take: an oval or a rounded rectangle.
 */
namespace Tutorial
{
	public enum TutorialHighlightType
	{
		Oval,
		RoundedRect
	}
}
