/*
 * Keeps the object it is attached to alive across scene loads.
 */
using UnityEngine;

namespace Utils {
  public class DontDestroyOnLoad : MonoBehaviour {
    private void Awake() {
      DontDestroyOnLoad(gameObject);
    }
  }
}
