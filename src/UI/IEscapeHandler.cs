/*
 * Contract for something that handles the escape key; the lowercase property matches the
 * MonoBehaviour one.
 */
namespace UI
{
	public interface IEscapeHandler
	{
		bool isActiveAndEnabled { get; }

		bool OnEscapePressed();
	}
}
