/*
 * Runs coroutines for code that has no MonoBehaviour of its own. Each call creates a fresh
 * GameObject named holderName, keeps it across scene loads, runs the coroutine on it and destroys
 * it when the coroutine finishes. RunUntil waits for the predicate, polled by WaitUntil, before
 * invoking its action.
 */
using System;
using System.Collections;
using UnityEngine;
using JetBrains.Annotations;

namespace Utils {
  public class CoroutineRunner : MonoBehaviour {
    public static void Run(IEnumerator coroutine, string holderName = "") {
      GameObject container = new GameObject(holderName);
      DontDestroyOnLoad(container);
      CoroutineRunner runner = container.AddComponent<CoroutineRunner>();
      runner.InternalRun(coroutine);
    }

    public static void RunUntil([NotNull]Func<bool> waitUntil, Action action, string holderName = ""){
      GameObject container = new GameObject(holderName);
      DontDestroyOnLoad(container);
      CoroutineRunner runner = container.AddComponent<CoroutineRunner>();
      runner.InternalRun(Until(waitUntil, action));
    }

    private void InternalRun(IEnumerator coroutine) {
      StartCoroutine(CoroutineWrapper(coroutine));
    }

    private IEnumerator CoroutineWrapper(IEnumerator coroutine) {
      // Yielding the enumerator runs it as a nested coroutine, so the destroy below waits for it
      // to finish.
      yield return coroutine;
      // Unity's null check turns true once the object has already been destroyed elsewhere, which
      // avoids destroying it twice.
      if (gameObject != null) {
        Destroy(gameObject);
      }
    }

    private static IEnumerator Until(Func<bool> waitUntil, Action action) {
      yield return new WaitUntil(waitUntil);
      // A null action is allowed; the wait then only delays the holder's destruction.
      action?.Invoke();
    }
  }
}
