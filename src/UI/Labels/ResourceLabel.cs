/*
 * Shows a numeric resource as a rounded integer, either set at once or animated with a DOTween
 * float tween over _changeDuration seconds.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Labels
{
    public class ResourceLabel:MonoBehaviour
    {
        [SerializeField] private float _changeDuration;
        [SerializeField] private Text _resource;

        private float _oldValue;
        private Tween _tween;
        
        public void SetCurrency(float chips, bool instant = false)
        {
            _tween.SafeKill();

            if (instant)
                SetText(chips);
            else 
                _tween = DOVirtual.Float(_oldValue, chips, _changeDuration, SetText).Play();
            
            // The next tween starts from the last target, not from the number on screen: if a
            // 100→200 tween is cut off at 150 by a call for 300, the next tween runs 200→300.
            _oldValue = chips;
        }

        private void SetText(float value)
        {
            _resource.text = $"{Mathf.RoundToInt(value)}";
        }
    }
}
