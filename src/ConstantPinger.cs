/*
 * Makes the required Graphic flicker every frame, switching between the color it had in Awake and
 * a copy with half the alpha.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class ConstantPinger : MonoBehaviour
{
    private Graphic _target;
    private bool _phase;
    private Color _defaultColor;
    private Color _phaseColor;

    void Awake()
    {
        _target = GetComponent<Graphic>();
        _defaultColor = _target.color;

        _phaseColor = _target.color;
        _phaseColor.a /= 2;
    }

    void Update()
    {
        _phase = !_phase;
        _target.color = _phase ? _phaseColor : _defaultColor;
    }
}
