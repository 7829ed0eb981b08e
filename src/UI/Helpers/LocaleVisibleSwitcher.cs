/*
 * Shows its game object only when the localizer's active locale equals the configured locale
 * string. It rechecks on Start, on enable and whenever localized texts are refreshed.
 */
using Utils.Localization;
using Zenject;
using UnityEngine;
using Utils;

namespace UI.Helpers
{
    public class LocaleVisibleSwitcher : MonoBehaviour
    {
        [SerializeField] private string _locale = "ru";
        [Inject] private Localizer _localizer;

        private bool IsLocaleRight => _localizer.GetActiveLocale() == _locale;

        private void Awake()
        {
            // Attached in Awake and detached in OnDestroy rather than on enable and disable, so a
            // hidden object still receives locale changes and can turn itself back on.
            EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
        }

        private void Start()
        {
            UpdateVisible();
        }

        private void OnEnable()
        {
            UpdateVisible();
        }


        private void OnDestroy()
        {
            EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
        }

        private void OnLocaleChanged(Localizer.LocalizeTextsEvent args)
        {
            UpdateVisible();
        }

        private void UpdateVisible()
        {
            gameObject.SetActive(IsLocaleRight);
        }
    }
}
