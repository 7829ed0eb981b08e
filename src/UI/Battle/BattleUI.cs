/*
 * Slides the battle UI panel by changing its width. When the battle manager reports an initialized
 * battle, the size delta shrinks by 700 on x, and a BattleEndedEvent grows it back, each over 0.8
 * seconds.
 */
using Data;
using DG.Tweening;
using UnityEngine;
using Zenject;

namespace UI.Battle
{
    public class BattleUI : MonoBehaviour
    {
        [Inject] private readonly BattleManager _battleManager;
        private RectTransform _transform;
        private Tween _tween;

        void Awake()
        {
            _transform = GetComponent<RectTransform>();
        }

        void Start()
        {
            _battleManager.BattleInitialized += Show;
            EventManager.Attach<Events.BattleEndedEvent>(OnBattleEnded);
        }

        void OnDestroy()
        {
            _battleManager.BattleInitialized -= Show;
            EventManager.Detach<Events.BattleEndedEvent>(OnBattleEnded);
        }

        private void OnBattleEnded(Events.BattleEndedEvent e)
        {
            Hide();
        }

        private void Show()
        {
            _tween.SafeKill();
            // SetRelative adds the change to the current size, so a width of 1000 becomes 300 here
            // and 1000 again after Hide, as long as the calls alternate.
            _tween = _transform.DOSizeDelta(new Vector2(-700, 0), 0.8f).SetRelative().SetEase(Ease.Linear).Play();
        }

        private void Hide()
        {
            _tween.SafeKill();
            _tween = _transform.DOSizeDelta(new Vector2(700, 0), 0.8f).SetRelative().SetEase(Ease.Linear).Play();
        }
    }
}
