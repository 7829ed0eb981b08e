/*
 * Effect that moves a fixed-length line segment from a start point to an end point over its
 * lifetime, briefly shows a muzzle flash at the start, may play a whiz sound when spawned, and
 * spawns a pooled hit effect where the segment finishes. SetPoints must run before the first
 * Update, which uses the flash and vectors it sets.
 */
using System.Collections.Generic;
using UnityEngine;
using Audio;
using Utils;

public class ProjectileEffect : Effect
{
    [SerializeField] protected float m_projectileLength = 6f;
    [SerializeField] protected GameObject m_muzzleFlashPrefab;
    [SerializeField] protected Effect m_hitEffectPrefab;
    [SerializeField] protected LineRenderer m_lineRenderer;

    [SerializeField] protected float m_muzzleFlashStayDelay = 0.1f;

    [SerializeField] private float m_pitchChange;
    [SerializeField] private bool m_playWhizAlways;
    [SerializeField] private List<AudioClip> m_whizSounds;

    public bool HitSomething { get; set; } = true;

    protected GameObject MuzzleFlash;

    protected Vector3 StartPosition;
    protected Vector3 EndPosition;

    private Vector3 _projectileVector;
    private float _totalLength;

    public override void Spawned()
    {
        if (m_whizSounds.Count > 0)
        {
            // Each call plays with a 10% chance unless m_playWhizAlways is set, using a random
            // pitch offset within plus or minus m_pitchChange.
            if (Random.value < 0.1f || m_playWhizAlways)
            {
                BehaviourSingleton<AudioManager>.Instance.Play(Channel.SoundEffectsImpact, m_whizSounds,
                    Random.Range(-m_pitchChange, m_pitchChange));
            }
        }
    }

    protected virtual void SetEndPoint(Vector3 end)
    {
        EndPosition = end;
    }

    protected virtual void SetStartPoint(Vector3 start)
    {
        StartPosition = start;
        transform.position = start;

        if (!MuzzleFlash)
        {
            MuzzleFlash = Instantiate(m_muzzleFlashPrefab);
            MuzzleFlash.transform.parent = transform;
        }

        MuzzleFlash.transform.position = start;
        MuzzleFlash.SetActive(true);
    }
    
    public void SetPoints(Vector3 start, Vector3 end)
    {
        start.z -= ZDepth;
        end.z -= ZDepth;
        
        SetStartPoint(start);
        SetEndPoint(end);

        var dirVector = (end - start).normalized;
        var angle = Mathf.Atan2(dirVector.y, dirVector.x) * Mathf.Rad2Deg;

        MuzzleFlash.transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);

        _projectileVector = (end - start).normalized;
        // Distance the segment travels: a 20-unit path with length 6 gives 14.
        _totalLength = (end - start).magnitude - m_projectileLength;

        StartPosition = start;
        EndPosition = end;
    }

    protected override void Update()
    {
        base.Update();

        // The flash hides once the stay delay has elapsed; with lifetime 0.5 and delay 0.1, that
        // is when less than 0.4 remains.
        if (CurrentLifetime < m_lifetime - m_muzzleFlashStayDelay)
        {
            MuzzleFlash.SetActive(false);
        }

        // Runs from 0 to 1 as lifetime drains: for start (0,0), end (20,0) and length 6, halfway
        // puts head at x=7 and tail at x=13, and the end puts tail at 20.
        var delta = 1 - CurrentLifetime / m_lifetime;
        
        var head = StartPosition + _projectileVector * (delta * _totalLength);
        var tail = head + m_projectileLength * _projectileVector;
        
        m_lineRenderer.SetPosition(1, head);
        m_lineRenderer.SetPosition(0, tail);

        // Hidden when the path is shorter than twice the segment length, e.g. a 10-unit path with
        // length 6.
        m_lineRenderer.enabled = m_projectileLength <= _totalLength;

        // base.Update has already deactivated the object this frame, so the hit spawns only once.
        if (CurrentLifetime <= 0f && HitSomething)
        {
            var hit = EffectManager.Instance.Spawn(m_hitEffectPrefab, tail);

            if (hit != null)
            {
                var dirVector = (EndPosition - StartPosition).normalized;
                var angle = Mathf.Atan2(dirVector.y, dirVector.x) * Mathf.Rad2Deg;
                hit.transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
            }
        }
    }
}
