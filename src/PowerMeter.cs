/*
 * Drives the ship power display. Each frame Update passes the assigned Ship's gain, use and power
 * ratio to UpdateMeter, which re-tweens a bar and rewrites a label only when gain or use has
 * changed. The bar fills with the share of power missing and flashes while use exceeds gain.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PowerMeter : NonPersistentSingleton<PowerMeter>
{
    [SerializeField] private Transform _indicator;
    [SerializeField] private Image m_redBar = null;
    [SerializeField] private float m_tweenDuration;
    [SerializeField] private float m_tweenDelay;
    [SerializeField] private Text m_text = null;
    [SerializeField] private RectTransform _icon = null;

    public Ship Ship { get; set; }

    /// <summary>
    /// These start at -1 so the first reading with non-negative values counts as a change.
    /// </summary>
    private float _prevLoss = -1;
    private float _prevGain = -1;

    private const float MaxFlashTime = 0.3f;
    private bool _flashing;

    public Vector3 GetIconPosition()
    {
        return _icon.position;
    }

    private void UpdateMeter(float gain, float loss, float ratio)
    {
        // A NaN ratio counts as 0, giving a full bar; e.g. ratio 0.75 fills 0.25 and the label
        // reads 75% (loss/gain).
        var normalizedRatio = float.IsNaN(ratio) ? 0f : Mathf.Clamp01(ratio);
        var changed = Mathf.Abs(loss - _prevLoss) > float.Epsilon || Mathf.Abs(gain - _prevGain) > float.Epsilon;
        _prevLoss = loss;
        _prevGain = gain;
        if (!changed)
            return;

        // With no gain or no use the bar turns gray and stops flashing.
        if (gain < float.Epsilon || loss < float.Epsilon)
        {
            m_redBar.color = Color.gray;
            _flashing = false;
        }
        else
        {
            m_redBar.color = Color.red;
            _flashing = gain < loss;
        }

        // DOKill on the bar also stops a running flash before the new tweens start.
        m_redBar.DOKill();
        m_redBar.DOFillAmount(Mathf.Clamp01(1 - normalizedRatio), m_tweenDuration)
            .SetEase(Ease.InOutSine)
            .SetDelay(m_tweenDelay)
            .Play();

        // Six yoyo loops of 0.3 seconds each fade the bar to 10% alpha and back.
        if (_flashing)
            m_redBar.DOColor(new Color(1,0,0,0.1f), MaxFlashTime)
                .SetEase(Ease.InOutSine)
                .SetDelay(m_tweenDelay)
                .SetLoops(6, LoopType.Yoyo)
                .Play();

        if (m_text != null)
        {
            if (gain > 0 && loss > 0)
                m_text.text = $"{Mathf.Round(normalizedRatio * 100)}% ({loss}/{gain})";
            else if (gain > 0)
                m_text.text = "INF";
            else
                m_text.text = "0%";
        }
    }

    public void SetIndicatorRotation(float value)
    {
        // The angle is negated so positive values turn the indicator clockwise.
        _indicator.rotation = Quaternion.Euler(0, 0, -value);
    }

    private void Update()
    {
        if (Ship != null)
            UpdateMeter(Ship.PowerGain, Ship.PowerUse, Ship.CurrentPowerRatio);
    }
}
