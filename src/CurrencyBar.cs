/*
 * Shows the player's level and soft and hard currency amounts, and switches the shop button
 * between enabled and disabled looks. OnEnable subscribes to flow and level events and writes the
 * current amounts straight into the texts. Update then polls the player data each frame. When an
 * amount differs from the last one seen, it starts a half-second coroutine that counts the shown
 * number toward the new value. OnDisable unsubscribes and stops both counting coroutines.
 */
using System.Collections;
using UI.Popup;
using Data;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Utils;

public class CurrencyBar : MonoBehaviour
{
    [SerializeField] private Text m_levelText;
    [SerializeField] private Text m_softText;
    [SerializeField] private Text m_hardText;
    [SerializeField] private Button m_shopButton;
    [SerializeField] private Image m_shopIcon;
    [SerializeField] private Sprite m_shopIconNormal;
    [SerializeField] private Sprite m_shopIconDisabled;

    [Inject] private readonly FirstTimeFlow _firstTimeFlow;
    [Inject] private readonly PopupManager _popupManager;
    [Inject] private readonly PlayerData _playerData;

    private int _prevSoftCurrency;
    private int _prevHardCurrency;

    private Coroutine _softTween;
    private Coroutine _hardTween;

    private void Awake()
    {
        m_shopButton.onClick.AddListener(GoToShop);
    }

    private void OnEnable()
    {
        _firstTimeFlow.StateChanged += OnFlowStateChanged;
        _playerData.PlayerLevelChanged += OnPlayerLevelChanged;

        // Primes the shop button and level text on enable; the state argument is ignored because
        // the handler reads the flow itself.
        OnFlowStateChanged(FlowState.Buy1);
        OnPlayerLevelChanged();

        // Storing the current amounts here means the first Update after enabling sees no change,
        // so no counting animation plays on open.
        _prevSoftCurrency = _playerData.SoftCurrency;
        m_softText.text = ((long)_prevSoftCurrency).DotFormat();
        _prevHardCurrency = _playerData.HardCurrency;
        m_hardText.text = ((long)_prevHardCurrency).DotFormat();
    }

    private void Update()
    {
        if (_playerData == null)
        {
            enabled = false;
            throw new System.NullReferenceException("PlayerData is null!");
        }

        int currentSoft = _playerData.SoftCurrency;
        int currentHard = _playerData.HardCurrency;

        if (currentSoft != _prevSoftCurrency)
        {
            // A running count is stopped and the new one starts from the previous target rather
            // than the number on screen, so a change mid-animation restarts from that target.
            SafeStop(_softTween);
            _softTween = StartCoroutine(Tween(_prevSoftCurrency, currentSoft, UpdateSoft));
            _prevSoftCurrency = currentSoft;
        }

        if (currentHard != _prevHardCurrency)
        {
            SafeStop(_hardTween);
            _hardTween = StartCoroutine(Tween(_prevHardCurrency, currentHard, UpdateHard));
            _prevHardCurrency = currentHard;
        }
    }

    private void OnDisable()
    {
        if (_playerData != null)
        {
            _firstTimeFlow.StateChanged -= OnFlowStateChanged;
            _playerData.PlayerLevelChanged -= OnPlayerLevelChanged;
        }

        SafeStop(_softTween);
        SafeStop(_hardTween);
    }

    private void SafeStop(Coroutine coroutine)
    {
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }
    }

    /// <summary>
    /// After each frame's yield, the value moves linearly by the elapsed fraction of tweenTime; for
    /// example, from 100 to 200 at 0.25 s the fraction is 0.5 and 150 is shown. The cast to long
    /// drops fractions.
    /// </summary>
    private IEnumerator Tween(long from, long to, System.Action<long> onUpdate)
    {
        float time = 0;
        var delta = (to - from);

        while (time < tweenTime)
        {
            yield return null;

            time += Time.deltaTime;

            var currentTime = Mathf.InverseLerp(0, tweenTime, time);

            var value = from + delta * currentTime;
            onUpdate((long)value);
        }
        // Writes the target once more after the loop, so the text always ends on it.
        onUpdate(to);
    }

    private const float tweenTime = 0.5f;

    private void UpdateSoft(long value)
    {
        m_softText.text = value.DotFormat();
    }

    private void UpdateHard(long value)
    {
        m_hardText.text = value.DotFormat();
    }

    private void OnFlowStateChanged(FlowState state)
    {
        if (_firstTimeFlow.IsAfterFlow())
        {
            m_shopButton.interactable = true;
            m_shopIcon.sprite = m_shopIconNormal;
        }
        else
        {
            // The branch above sets interactable back to true once the flow is passed.
            m_shopButton.interactable = false;
            m_shopIcon.sprite = m_shopIconDisabled;
        }
    }

    private void OnPlayerLevelChanged()
    {
        m_levelText.text = _playerData.PlayerLevel.ToString();
    }

    private void GoToShop()
    {
        _popupManager.ShowShop();
        TrackerManager.Instance.SendEvent(TrackEventName.TE_ShopOpenPlus);
    }
}
