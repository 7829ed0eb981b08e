/*
 * Extends the assert contract with subscribe and unsubscribe calls, for checks that listen to
 * events.
 */
using IntegrationTests.Finders;

namespace IntegrationTests
{
	public interface IEventAssert: IAssert
	{
		void Subscribe();
		void Unsubscribe();
	}
}
