/*
 * Base for self-expiring visual effects: Awake caches the Transform and runs the OnAwake hook, and
 * each frame Update copies a followed transform's position and counts CurrentLifetime down,
 * deactivating the object once it reaches zero.
 */
using UnityEngine;

public class Effect : MonoBehaviour
{
    public const float ZDepth = 5f;
    
    [SerializeField] protected float m_lifetime;
    /// <summary>
    /// Starts at zero, so an instance enabled without SetLifetime or ResetLifetime turns itself off
    /// on its first Update.
    /// </summary>
    protected float CurrentLifetime;

    public Transform Follow { get; set; }
    public Transform Transform { get; private set; }

    public void SetLifetime(float time)
    {
        CurrentLifetime = time;
    }

    public void ResetLifetime()
    {
        CurrentLifetime = m_lifetime;
    }

    private void Awake()
    {
        Transform = GetComponent<Transform>();
        OnAwake();
    }

    protected virtual void OnAwake() { }

    protected virtual void Update()
    {
        if (Follow != null)
        {
            Transform.position = Follow.transform.position;
        }

        CurrentLifetime -= Time.deltaTime;

        if (CurrentLifetime <= 0f)
        {
            gameObject.SetActive(false);
        }
    }

    public virtual void Spawned()
    {
    }
}
