/*
 * Carousel entry for one battle mode, with its icon image and an optional lock overlay.
 */
using UI.Controls;
using UnityEngine;
using UnityEngine.UI;

namespace UI.BattleSelection
{
    [RequireComponent(typeof(Image))]
    public class BattleSelectionItem : CarouselItem
    {
        [SerializeField] private BattleSelectionType _type = BattleSelectionType.None;
        [SerializeField] private Image _image = default;
        [SerializeField] private GameObject _lockState;

        public BattleSelectionType Type => _type;

        public void SetSprite(Sprite sprite, Color iconColor)
        {
            _image.sprite = sprite;
            // Only RGB comes from iconColor and the image keeps its current alpha, so white on an
            // image at alpha 0.5 gives (1, 1, 1, 0.5).
            iconColor.a = _image.color.a;
            _image.color = iconColor;
        }

        public void SetLockState(bool isLocked)
        {
            // Items without a lock overlay ignore this call.
            if (_lockState != null)
            {
                _lockState.SetActive(isLocked);
            }
        }
    }
}
