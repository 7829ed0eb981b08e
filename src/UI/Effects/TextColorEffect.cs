/*
 * On start, tints the Text toward the target color and back forever with linear easing, each leg
 * taking the set duration.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Effects
{
    [RequireComponent(typeof(Text))]
    public class TextColorEffect : MonoBehaviour
    {
        [SerializeField] private Color _targetColor;
        [SerializeField] private float _duration;

        private void Start()
        {
            var text = GetComponent<Text>();
            text.DOColor(_targetColor, _duration).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo).Play();
        }
    }
}
