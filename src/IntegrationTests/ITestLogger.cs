/*
 * Logging sink for integration tests, taking either plain messages or exceptions.
 */
using System;

namespace IntegrationTests
{
	public interface ITestLogger
	{
		void Log(string message);
		void LogException(Exception exception);
	}
}
