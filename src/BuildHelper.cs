using DG.Tweening;
using IO;
using JetBrains.Annotations;
using UI.Controls.Base;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
#if UNITY_EDITOR
using NUnit.Framework;
#endif

public class BuildHelper : MonoBehaviour
{
    [SerializeField]
     private Text _text;

    [Inject]
    private IInput _input;

   
    private RectTransform _transform;
    private Vector2 _originalSize;

    private void Awake()
    {
        _transform = GetComponent<RectTransform>();
        _originalSize = _transform.sizeDelta;
        _transform.sizeDelta = Vector2.zero;
    }

    private void Update()
    {
        if (_input.GetMouseButtonDown(0))
        {
            HideInstantly();
        }
    }

    private void OnDisable()
    {
        HideInstantly();
    }

    private void HideInstantly()
    {
        _transform.DOKill();
        gameObject.SetActive(false);
        _transform.sizeDelta = Vector2.zero;
    }

    public void Show([NotNull] string text)
    {
        _text.text = text;
        _transform.DOKill();
        gameObject.SetActive(true);
        DOTween.Sequence().Append(_transform.DOSizeDelta(_originalSize, 0.25f)
            .SetEase(Ease.Linear)).AppendInterval(1.5f)
            .Append(_transform.DOSizeDelta(Vector2.zero, 0.25f).SetEase(Ease.Linear)).SetEase(Ease.Linear)
            .SetTarget(_transform).OnComplete(HideInstantly).Play();
    }
}
