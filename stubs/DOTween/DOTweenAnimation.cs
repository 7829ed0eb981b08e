// Stand-in for DOTween's DOTweenAnimation component: a tween set up in serialized fields, created on Awake and played on Start when autoPlay (library not available here).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public class DOTweenAnimation : MonoBehaviour
    {
        public enum AnimationType
        {
            None,
            Move,
            LocalMove,
            LocalRotate,
            Scale,
            Color,
            Fade,
            AnchorPos
        }

        public AnimationType animationType;
        public Component target;
        public float duration = 1f;
        public float delay;
        public Ease easeType = Ease.OutQuad;
        public int loops = 1;
        public LoopType loopType;
        public bool isRelative;
        public bool isFrom;
        public bool autoPlay = true;
        public bool autoKill = true;
        public float endValueFloat;
        public Vector3 endValueV3;
        public Color endValueColor = new Color(1f, 1f, 1f, 1f);

        public Tween tween;

        private void Awake()
        {
            var t = target != null ? target : transform;
            Tweener created = null;
            switch (animationType)
            {
                case AnimationType.Move:
                    created = t.transform.DOMove(endValueV3, duration);
                    break;
                case AnimationType.LocalMove:
                    created = t.transform.DOLocalMove(endValueV3, duration);
                    break;
                case AnimationType.LocalRotate:
                    created = t.transform.DOLocalRotate(endValueV3, duration);
                    break;
                case AnimationType.Scale:
                    created = t.transform.DOScale(endValueV3, duration);
                    break;
                case AnimationType.AnchorPos:
                    created = t.transform is RectTransform rect ? rect.DOAnchorPos(endValueV3, duration) : null;
                    break;
                case AnimationType.Color:
                    created = t is Graphic graphic ? graphic.DOColor(endValueColor, duration)
                        : t is SpriteRenderer sprite ? sprite.DOColor(endValueColor, duration) : null;
                    break;
                case AnimationType.Fade:
                    created = t is Graphic g ? g.DOFade(endValueFloat, duration)
                        : t is CanvasGroup group ? group.DOFade(endValueFloat, duration)
                        : t is SpriteRenderer s ? s.DOFade(endValueFloat, duration) : (Tweener)null;
                    break;
            }
            if (created == null)
            {
                return;
            }
            created.SetTarget(gameObject).SetDelay(delay).SetEase(easeType).SetLoops(loops, loopType).SetRelative(isRelative);
            created.AutoKill = autoKill;
            if (isFrom)
            {
                created.From();
            }
            tween = created;
        }

        private void Start()
        {
            if (autoPlay)
            {
                tween.Play();
            }
        }

        public void DOPlay() => tween.Play();
    }
}
