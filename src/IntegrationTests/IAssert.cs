/*
 * Contract for a check that can be set up against a parent and an index, then run with a message
 * prefix or formatter.
 */
using System;

namespace IntegrationTests
{
	public interface IAssert
	{
		void PerformAssert(string prefix = null);
		void PerformAssert(Func<string, string> messageFormatter);
		IAssert Setup(object parent, int index);
	}
}
