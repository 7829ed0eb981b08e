/*
 * Lazily created singleton ITestLogger whose methods discard every message and exception.
 */
using System;

namespace IntegrationTests
{
	public sealed class NullLogger : ITestLogger
	{
		private static NullLogger _instance;

		private NullLogger()
		{
		}

		public static NullLogger Instance => _instance ?? (_instance = new NullLogger());

		public void Log(string message)
		{
			// do nothing
		}

		public void LogException(Exception exception)
		{
			// do nothing
		}
	}
}
