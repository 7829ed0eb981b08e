/*
 * Declares a predicate delegate and a contract for looking up Unity objects, with an option to
 * include inactive ones.
 */
namespace IntegrationTests.Finders
{
	public delegate bool Condition<in T>(T target);

	public interface IFinder<out T>
		where T : UnityEngine.Object
	{
		T Find(object parent, int currentIndex = 0, bool includeInactive = false);
		T Find(bool includeInactive = false);
	}
}
