/*
 * Shows a pulsing tutorial marker that follows a target RectTransform. Init applies a
 * TutorialPulsarSettings entry and starts an endless fade pulse. Update moves the marker to the
 * target's world center each frame, and Stop hides and disables it once the settings or target are
 * gone.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image), typeof(RectTransform))]
public class TutorialPulsar : MonoBehaviour
{
    [SerializeField] private Material _material;
    private TutorialPulsarSettings _settings;
    private RectTransform _transform;
    private Image _image;

    private void Awake()
    {
        _transform = GetComponent<RectTransform>();
        _image = GetComponent<Image>();
    }

    private void Update()
    {
        // Under Unity a destroyed target compares equal to null, so the marker then stops by
        // itself.
        if (_settings?.Target != null)
            _transform.position = _settings.Target.GetWorldCenter();
        else
            Stop();
    }

    public void Init(TutorialPulsarSettings settings)
    {
        // Init can run before Unity calls Awake, for example on an inactive object, so the
        // components are fetched here first.
        if (_transform == null)
        {
            Awake();
        }
        _settings = settings;
        enabled = true;
        _image.sprite = _settings.Sprite;
        // A null material makes the Image use the default UI material.
        _image.material = _settings.UseDefaultMaterial ? null : _material;
        _image.enabled = true;
        _transform.SetDefaultAnchors();
        _transform.sizeDelta = _settings.Size;
        Pulse();
    }

    public void Stop()
    {
        _image.DOKill();
        enabled = false;
        _image.enabled = false;
        _settings = null;
    }

    private void Pulse()
    {
        _image.DOKill();
        // The pulse starts fully transparent in the settings color, then fades to MaxAlpha over
        // 1.2 seconds and back, looping until DOKill.
        var color = _settings.Color;
        color.a = 0;
        _image.color = color;
        _image.DOFade(_settings.MaxAlpha,1.2f).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo).Play();
    }
}

[Serializable]
public class TutorialPulsarSettings
{
    [SerializeField] public string Key;
    [SerializeField] public RectTransform Target;
    [SerializeField] public Color Color;
    [SerializeField] public Sprite Sprite;
    [SerializeField] public bool UseDefaultMaterial;
    [SerializeField] public Vector2 Size;
    [SerializeField] public float MaxAlpha = 1.0f;
}
