/*
 * Start-up component that keeps the screen awake, caps the frame rate at 30, calls
 * EventSystemInstantiator and spawns the test runner as an object kept across scene loads.
 */
using System;
using Data;
using IntegrationTests;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using Object = UnityEngine.Object;

public class EntryPoint : MonoBehaviour
{
    [SerializeField] private FpsCounter _fpsCounter;
    [SerializeField] private InGameTestRunner _inGameTestRunner;

    private void Awake()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 30;

        EventSystemInstantiator.InstantiateNormal(false);
        InstantiatePrefab(_inGameTestRunner);
    }

    private void InstantiatePrefab<T>(T prefab) where T : MonoBehaviour
    {
        var prefabInstance = Instantiate(prefab);
        DontDestroyOnLoad(prefabInstance.gameObject);
    }
    
    /// <summary>
    /// Creates a fresh GameObject named after T with T attached and marks it to persist across
    /// scene loads.
    /// </summary>
    private void Instantiate<T>() where T : MonoBehaviour
    {
        var goName = typeof(T).Name;
        var go = new GameObject(goName, typeof(T));
        DontDestroyOnLoad(go);
    }
}
