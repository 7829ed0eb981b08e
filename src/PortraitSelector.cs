/*
 * Animates a male and female portrait pair so the chosen one comes forward. Start records each
 * portrait's layout position and scale as its inactive pose. Choose tweens both portraits between
 * inactive and active poses over one second, tinting the chosen one white and dimming the other.
 */
using Data;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class PortraitSelector : MonoBehaviour
{
    [SerializeField] private Image _maleImage;
    [SerializeField] private Image _femaleImage;
    [SerializeField] private Vector2 _maleScaleActive;
    [SerializeField] private Vector2 _femaleScaleActive;

    /// <summary>
    /// Multiplies the sprite colors to 30% brightness to dim the portrait that is not chosen.
    /// </summary>
    private readonly Color _fadeColor = new Color(.3f, .3f, .3f, 1);

    private RectTransform _maleTransform;
    private RectTransform _femaleTransform;

    private Vector2 _malePosActive;
    private Vector2 _femalePosActive;
    private Vector2 _malePosInactive;
    private Vector2 _femalePosInactive;

    private Vector2 _maleScaleInactive;
    private Vector2 _femaleScaleInactive;

    private void Start()
    {
        _maleTransform = _maleImage.GetComponent<RectTransform>();
        _femaleTransform = _femaleImage.GetComponent<RectTransform>();
        _malePosInactive = _maleTransform.anchoredPosition;
        _femalePosInactive = _femaleTransform.anchoredPosition;
        _maleScaleInactive = _maleTransform.localScale;
        _femaleScaleInactive = _femaleTransform.localScale;
        // Active poses keep the layout y but move to x -100 for male and 100 for female; Choose
        // needs these and the cached transforms, so it must not run before Start.
        _malePosActive = _malePosInactive;
        _malePosActive.x = -100;
        _femalePosActive = _femalePosInactive;
        _femalePosActive.x = 100;
    }

    public void Choose(Genders gender)
    {
        // Killing running tweens on both images and transforms lets a quick second choice start
        // from the current pose instead of competing with the old tweens.
        _maleImage.DOKill();
        _femaleImage.DOKill();
        _maleTransform.DOKill();
        _femaleTransform.DOKill();

        if (gender == Genders.Male)
        {
            // Moving the chosen portrait to the last sibling draws it over the other one.
            _maleTransform.SetAsLastSibling();
            _maleImage.DOColor(Color.white, 1).Play();
            _femaleImage.DOColor(_fadeColor, 1).Play();

            _maleTransform.DOScale(_maleScaleActive, 1).Play();
            _maleTransform.DOAnchorPos(_malePosActive, 1).Play();
            _femaleTransform.DOScale(_femaleScaleInactive, 1).Play();

            _femaleTransform.DOAnchorPos(_femalePosInactive, 1).Play();
        }
        else
        {
            _femaleTransform.SetAsLastSibling();
            _maleImage.DOColor(_fadeColor, 1).Play();
            _femaleImage.DOColor(Color.white, 1).Play();

            _maleTransform.DOScale(_maleScaleInactive, 1).Play();
            _maleTransform.DOAnchorPos(_malePosInactive, 1).Play();
            _femaleTransform.DOScale(_femaleScaleActive, 1).Play();

            _femaleTransform.DOAnchorPos(_femalePosActive, 1).Play();
        }
    }
}
