/*
 * Keeps itself across scene loads and, on Awake, instantiates each prefab in _singletones through
 * Zenject's IInstantiator so injection applies. Each instance is parented at this object's origin,
 * so the instances persist with it.
 */
using UnityEngine;
using Zenject;

namespace Utils {
  public class SingletonManager : MonoBehaviour {
    [SerializeField] private GameObject[] _singletones;

    [Inject]
    private readonly IInstantiator _instantiator;

    private void Awake() {
      DontDestroyOnLoad(gameObject);

      Transform transform = GetComponent<Transform>();
      foreach (GameObject prefab in _singletones) {
        GameObject go = _instantiator.InstantiatePrefab(prefab);
        go.transform.SetParent(transform);
        go.transform.localPosition = Vector3.zero;
      }
    }
  }
}
