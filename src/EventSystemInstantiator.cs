/*
 * Creates an EventSystem from a named prefab under Resources (normal, substitute or test) and
 * keeps it alive across scene loads. Every entry point goes through Instantiate, which either
 * replaces any existing EventSystems or stops. The substitute and test entry points then read
 * their input component from the new object.
 */
using IO;
using IntegrationTests;
using UnityEngine;
using UnityEngine.EventSystems;

public static class EventSystemInstantiator
{
	private const string Normal = "EventSystem";
	private const string Substitute = "SubstituteEventSystem";
	private const string Test = "TestEventSystem";

	public static void InstantiateNormal(bool force = false)
	{
		Instantiate(Normal, force);
	}

	public static IInput InstantiateSubstitute(bool force)
	{
		var eventSystem = Instantiate(Substitute, force);

		// Instantiation was declined because an EventSystem already exists, so the input component
		// comes from that existing one instead, or null if there is none.
		if (eventSystem == null)
		{
			var existing = Object.FindObjectOfType<EventSystem>();
			return existing != null ? existing.GetComponentInChildren<IInput>(true) : null;
		}

		return eventSystem.GetComponentInChildren<IInput>(true);
	}

	public static TestInput InstantiateTest()
	{
		// Forced, so Instantiate does not take its null-returning path here.
		var eventSystem = Instantiate(Test, true);

		return eventSystem.GetComponentInChildren<TestInput>();
	}

	/// <summary>
	/// Returns null when an EventSystem exists and force is false, so callers reading components
	/// off the result must handle that case.
	/// </summary>
	private static GameObject Instantiate(string name, bool force)
	{
		var eventSystems = Object.FindObjectsOfType<EventSystem>();

		if (eventSystems.Length > 0)
		{
			if (!force)
			{
				Debug.LogWarning("EventSystemInstantiator: another EventSystem found, aborting instantiation...");
				return null;
			}

			Debug.LogWarning("EventSystemInstantiator: another EventSystem found, destroying...");
			foreach (var eventSystem in eventSystems)
			{
				Object.Destroy(eventSystem.gameObject);
			}
		}


		var instance = Object.Instantiate(Resources.Load<GameObject>(name));

		instance.name = instance.name.Replace("(Clone)", string.Empty);

		Object.DontDestroyOnLoad(instance);

		return instance;
	}
}
