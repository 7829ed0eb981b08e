/*
 * Lazily created singleton logger that sends messages to the Unity console as warnings and sends
 * exceptions through Debug.LogException.
 */
using System;
using UnityEngine;

namespace IntegrationTests
{
	public sealed class DefaultLogger : ITestLogger
	{
		private static DefaultLogger _instance;

		private DefaultLogger()
		{
		}

		public static DefaultLogger Instance => _instance ?? (_instance = new DefaultLogger());

		public void Log(string message)
		{
			Debug.LogWarning(message);
		}

		public void LogException(Exception exception)
		{
			Debug.LogException(exception);
		}
	}
}
