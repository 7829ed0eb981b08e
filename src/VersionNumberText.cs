/*
 * Shows the localized version label, application version and bundle version code in a Text, and
 * rebuilds it whenever a LocalizeTextsEvent arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Utils.Localization;

public class VersionNumberText : MonoBehaviour
{
    [SerializeField]
    private Text m_text;
    [SerializeField]
    private string _prefixText = "%GAME_VERSION%";

    private void Start()
    {
        EventManager.Attach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
        SetVersion();
    }

    private void OnDestroy()
    {
        // Detaching stops the event from calling SetVersion on a destroyed component.
        EventManager.Detach<Localizer.LocalizeTextsEvent>(OnLocaleChanged);
    }

    private void SetVersion()
    {
        // The text takes the form "<converted prefix> <version> (<code>)".
        m_text.text = BehaviourSingleton<Localizer>.Instance.Convert(_prefixText) + " " + Data.CustomScriptableObject<Settings>.Instance.applicationVersionHACK 
                      + " (" + Data.CustomScriptableObject<Settings>.Instance.bundleVersionCode + ")";
    }

    private void OnLocaleChanged(Localizer.LocalizeTextsEvent e)
    {
        SetVersion();
    }
}
