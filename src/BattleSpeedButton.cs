/*
 * Toggles battle speed from a button, hiding itself for players below the configured level. Each
 * click raises the speed and refreshes the icon, and after the battle ends clicks are ignored.
 */
using Battle;
using Data;
using Events;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[RequireComponent(typeof(Button))]
public class BattleSpeedButton : MonoBehaviour
{
    [SerializeField] private Image _speedIcon;
    [SerializeField] private Sprite _x1Sprite;
    [SerializeField] private Sprite _x2Sprite;

    [Inject] private Settings _settings;
    [Inject] private PlayerData _playerData;
    [Inject] private BattleSpeedController _battleSpeedController;

    private bool _locked;

    private void Awake()
    {
        // Returning here skips attaching the listener, so the button stays hidden and inactive.
        if (_playerData.PlayerLevel < _settings.TimeScaleButtonMinLevel)
        {
            gameObject.SetActive(false);
            return;
        }

        GetComponent<Button>().onClick.AddListener(OnClick);
        EventManager.Attach<BattleEndedEvent>(OnBattleEnd);
        UpdateGraphics();
    }

    private void OnDestroy()
    {
        EventManager.Detach<BattleEndedEvent>(OnBattleEnd);
        // Blocks further clicks once the component is being destroyed.
        _locked = true;
    }

    private void OnClick()
    {
        if (_locked)
            return;
        
        _battleSpeedController.IncreaseSpeed();

        UpdateGraphics();
    }

    /// <summary>
    /// Detaches itself on the first battle end and locks the button.
    /// </summary>
    private void OnBattleEnd(BattleEndedEvent e)
    {
        EventManager.Detach<BattleEndedEvent>(OnBattleEnd);
        _locked = true;
    }

    /// <summary>
    /// Speeds other than X1 and X2 clear the icon.
    /// </summary>
    private void UpdateGraphics()
    {
        switch (_battleSpeedController.Speed)
        {
            case BattleSpeed.X1:
                _speedIcon.sprite = _x1Sprite;
                break;
            case BattleSpeed.X2:
                _speedIcon.sprite = _x2Sprite;
                break;
            default:
                _speedIcon.sprite = null;
                break;
        }
    }
}
