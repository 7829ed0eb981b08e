/*
 * Effect that draws a flickering beam from a start point to an end point with a LineRenderer,
 * keeping a muzzle-flash object at the start and a hit object at the end. Both objects are created
 * on the first SetPoints and reused as children afterward; each Update re-aims the flash,
 * stretches the texture to the beam length, and randomizes alpha and optionally width.
 */
using UnityEngine;

public class LaserEffect : Effect {
    
    [SerializeField] private GameObject m_muzzleFlashPrefab;
    [SerializeField] private GameObject m_hitEffectPrefab;

    [SerializeField] private float m_flickerMin;
    [SerializeField] private float m_flickerMax;

    [SerializeField] private bool m_randomWidth;
    [SerializeField] private float m_minWidth;
    [SerializeField] private float m_maxWidth;
    [SerializeField] private bool m_randomizeSide;

    private GameObject m_muzzleFlash;
    private GameObject m_hitEffect;

    [SerializeField] private LineRenderer m_lineRenderer;
    private Vector3 m_startPosition;
    private Vector3 m_endPosition;

    protected virtual void SetEndPoint(Vector3 end)
    {
        if (!m_hitEffect)
        {
            m_hitEffect = Instantiate(m_hitEffectPrefab);
            m_hitEffect.transform.parent = transform;
        }

        m_hitEffect.transform.position = end;
        // Relies on SetStartPoint having created m_muzzleFlash, which is why SetPoints calls it
        // first.
        m_muzzleFlash.gameObject.SetActive(true);
        m_endPosition = end;
    }

    protected virtual void SetStartPoint(Vector3 start)
    {
        transform.position = start;
        
        if (!m_muzzleFlash)
        {
            m_muzzleFlash = Instantiate(m_muzzleFlashPrefab);
            m_muzzleFlash.transform.parent = transform;
        }

        m_muzzleFlash.transform.position = start;
        m_muzzleFlash.gameObject.SetActive(true);
        m_startPosition = start;
    }

    private void OnEnable()
    {
        // Clears the previous beam when a pooled instance is re-enabled; Update writes both points
        // again.
        m_lineRenderer.SetPosition(0, Vector3.zero);
        m_lineRenderer.SetPosition(1, Vector3.zero);
    }

    public void SetPoints(Vector3 start, Vector3 end)
    {
        // Both points are pushed by ZDepth along z, matching the offset EffectManager.Spawn
        // applies to the transform.
        start.z -= ZDepth;
        end.z -= ZDepth;
        
        SetStartPoint(start);
        SetEndPoint(end);
        
        var dirVector = (end - start).normalized;
        var angle = Mathf.Atan2(dirVector.y, dirVector.x)*Mathf.Rad2Deg;

        // Subtracting 90 degrees turns the flash's up axis along the beam: a straight-up direction
        // gives atan2 of 90 and no rotation.
        m_muzzleFlash.transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
        m_startPosition = start;
    }

    protected override void Update()
    {
        base.Update();
        
        var dirVector = (m_endPosition - m_startPosition).normalized;
        var angle = Mathf.Atan2(dirVector.y, dirVector.x) * Mathf.Rad2Deg;

        if (m_muzzleFlash != null)
        {
            m_muzzleFlash.transform.rotation = Quaternion.Euler(0f, 0f, angle - 90f);
        }

        var length = (m_endPosition - m_startPosition).magnitude;
        // One texture repeat per 40 units of length, so an 80-unit beam tiles it twice and the
        // pattern keeps its density.
        m_lineRenderer.material.mainTextureScale = new Vector2(length / 40f, 1f);

        var color = new Color(1f, 1f, 1f, Random.Range(m_flickerMin, m_flickerMax));
        m_lineRenderer.startColor = color;
        m_lineRenderer.endColor = color;

        if (m_randomWidth)
        {
            var w = Random.Range(m_minWidth, m_maxWidth);

            // About half the time the width is negated when side randomization is on.
            if (m_randomizeSide && Random.value > 0.5f)
            {
                w = -w;
            }
            
            m_lineRenderer.startWidth = w;
            m_lineRenderer.endWidth = w;
        }
        
        if (m_hitEffect != null)
        {
            m_hitEffect.transform.position = m_endPosition;
        }

        // Index 0 holds the end point and index 1 the start point.
        m_lineRenderer.SetPosition(1, m_startPosition);
        m_lineRenderer.SetPosition(0, m_endPosition);
    }
}
