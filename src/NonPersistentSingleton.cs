using UnityEngine;

/// <summary>
/// Singleton to describe any behaviour that should not be persistent across scene change
/// </summary>
/// <typeparam name="T">Some Monobehaviour class to transform into Singleton</typeparam>
public class NonPersistentSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance { get; private set; }
    
    protected virtual void Awake()
    {
        // The first Awake wins and later copies destroy their whole GameObject. Nothing survives a
        // scene change.
        if (Instance == null)
        {
            Instance = FindObjectOfType<T>();
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
