/*
 * Animates two engine sprites: each frame it rescales them by random jitter times a shared growth
 * factor, and toggling IsBurning tweens the streak between the normal and burn colours while
 * copying that colour to the flare.
 */
using DG.Tweening;
using UnityEngine;

public class EngineAnimator : MonoBehaviour
{
    [SerializeField] private SpriteRenderer m_flareSpriteRenderer;
    [SerializeField] private SpriteRenderer m_streakSpriteRenderer;

    [SerializeField] private Vector3 m_originalFlareScale;
    [SerializeField] private Vector3 m_originalStreakScale;

    [SerializeField] private Color m_normalColor;
    [SerializeField] private Color m_burnColor;

    private const Ease Easing = Ease.OutSine;

    public Transform Transform { get; private set; }

    private bool _isBurning;

    public bool IsBurning
    {
        get => _isBurning;
        set
        {
            // Only a real change starts a tween, so setting the same value every frame does not
            // restart it.
            if (value != _isBurning)
            {
                _isBurning = value;
                UpdateBurn(value);
            }
        }
    }

    private void Awake()
    {
        Transform = GetComponent<Transform>();
        m_streakSpriteRenderer.color = m_normalColor;
        m_flareSpriteRenderer.color = m_normalColor;
    }

    /// <summary>
    /// Moves by one per second toward 2 while burning and toward 1 otherwise; at 30 fps it climbs
    /// about 0.033 a frame, reaching 2 after roughly a second.
    /// </summary>
    private float _additionScale = 1f;

    private void Update()
    {
        var randomDeltaX = Random.Range(0.8f, 1.2f);
        // The flare reuses one jitter for both axes, keeping its proportions; the streak gets
        // separate x and y jitter below.
        var randomDeltaY = randomDeltaX;

        var additionScaleTouch = _isBurning ? Time.deltaTime : -Time.deltaTime;
        _additionScale += additionScaleTouch;
        _additionScale = Mathf.Clamp(_additionScale, 1f, 2f);

        var sColor = m_flareSpriteRenderer.color;
        // Alpha is forced to 1 every frame, so the alpha of the configured colours never shows.
        sColor.a = 1f;
        m_flareSpriteRenderer.color = sColor;

        // Resetting the world rotation keeps the flare unrotated whatever the parent's
        // orientation.
        m_flareSpriteRenderer.transform.rotation = Quaternion.identity;
        var localScale = m_flareSpriteRenderer.transform.localScale;
        localScale.x = m_originalFlareScale.x * randomDeltaX * _additionScale;
        localScale.y = m_originalFlareScale.y * randomDeltaY * _additionScale;
        m_flareSpriteRenderer.transform.localScale = localScale;

        randomDeltaX = Random.Range(0.8f, 1.2f);
        randomDeltaY = Random.Range(0.8f, 1.2f);

        localScale = m_streakSpriteRenderer.transform.localScale;
        localScale.x = m_originalStreakScale.x * randomDeltaX * _additionScale;
        localScale.y = m_originalStreakScale.y * randomDeltaY * _additionScale;
        m_streakSpriteRenderer.transform.localScale = localScale;

        sColor = m_streakSpriteRenderer.color;
        sColor.a = 1f;
        m_streakSpriteRenderer.color = sColor;
    }

    private void UpdateBurn(bool isBurning)
    {
        m_streakSpriteRenderer.DOColor(isBurning ? m_burnColor : m_normalColor, 0.5f).SetEase(Easing).OnUpdate(CopyColor)
            .Play();
    }

    private void CopyColor()
    {
        m_flareSpriteRenderer.color = m_streakSpriteRenderer.color;
    }
}
