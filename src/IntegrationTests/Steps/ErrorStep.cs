/*
 * A step that throws InvalidOperationException as soon as its body is invoked.
 */
using System;
using System.Collections;

namespace IntegrationTests.Steps
{
	public class ErrorStep : TestStep
	{
		protected override IEnumerator InternalExecute()
		{
			throw new InvalidOperationException();
		}
	}
}
