/*
 * Lists kinds of mouse input: held, pressed down and released.
 */
namespace IntegrationTests
{
	public enum InputEvent
	{
		Mouse,
		MouseDown,
		MouseUp
	}
}
