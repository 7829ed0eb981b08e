/*
 * The first Awake stores the found T as Instance and keeps it across scenes when it is a root
 * object. Later duplicates flag themselves destroyed and destroy their GameObject.
 */
using UnityEngine;

public abstract class AbstractBehaviourSingleton : MonoBehaviour
{
}

public class BehaviourSingleton<T> : AbstractBehaviourSingleton where T : MonoBehaviour
{
    public static T Instance { get; private set; }
    protected virtual void Awake()
    {
        if (Instance == null)
        {
            if (transform.root == transform)
            {
                DontDestroyOnLoad(gameObject);    
            }
            Instance = FindObjectOfType<T>();
        }
        else
        {
            m_isDestroyed = true;
            Destroy(gameObject);
        }
    }
    
    public void TestInit()
    {
        Instance = GetComponent<T>();
    }
    protected bool m_isDestroyed;
}
