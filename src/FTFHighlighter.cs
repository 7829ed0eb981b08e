/*
 * Points the first-time tutorial at one UI element at a time. Each Highlight method picks pulsar
 * settings by a string key and, for most keys, tells HelpModuleDrag to scale or point at a target
 * button. Start reads the highlight key saved in the first-time flow data and calls the matching
 * method. StopHighlight ends both the pulsar and the HelpModuleDrag animation.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FTFHighlighter : NonPersistentSingleton<FTFHighlighter>
{
    [SerializeField]
    private GameObject m_buildButton;
    [SerializeField]
    private GameObject m_fithButton;
    [SerializeField]
    private GameObject m_addShipButton;
    [SerializeField]
    private GameObject m_buyButton;
    [SerializeField]
    private GameObject m_costPanelAcceptButton;
    [SerializeField]
    private GameObject m_goToShipYardButton;
    [SerializeField]
    private GameObject m_techtreeButton;
    [SerializeField] private TutorialPulsar _pulsar;
    /// <summary>
    /// The array from the Inspector, turned into _pulsarSettings in Awake and looked up by each
    /// entry's Key.
    /// </summary>
    [SerializeField] private TutorialPulsarSettings[] _settings;

    private Dictionary<string, TutorialPulsarSettings> _pulsarSettings;

    private string Highlight => FirstTimeFlow.Instance.data.highlight;

    protected override void Awake()
    {
        base.Awake();
        
        // Entries with an empty key are skipped. Two entries with the same key make ToDictionary
        // throw here.
        _pulsarSettings = _settings
            .Where(x => !string.IsNullOrEmpty(x.Key))
            .ToDictionary(x => x.Key, y=>y);
    }

    IEnumerator Start()
    {
        // Waits two frames before highlighting, so other objects' Start methods, and possibly
        // layout, run first.
        yield return null;
        yield return null;
        if (!string.IsNullOrEmpty(Highlight))
        {
            // A key that no case matches highlights nothing.
            switch (Highlight)
            {
                case "buyship":
                    HighlightBuyShip();
                    break;
                case "buybutton":
                    HighlightBuyButton();
                    break;
                case "battlebutton":
                    HighlightBattleButton();
                    break;
                case "buildbutton":
                    HighlightBuildButton();
                    break;
                case "techtree":
                    HighlightTechButton();
                    break;
            }
        }
    }

    private void Init(string key)
    {
        // A key with no settings stops the pulsar instead of leaving an earlier highlight running.
        // This applies to keys such as "shipyard" or "ffa" when no entry has them.
        if (_pulsarSettings.TryGetValue(key, out var settings))
        {
            _pulsar.Init(settings);
        }
        else
        {
            _pulsar.Stop();
        }
    }

    public void StopHighlight()
    {
        _pulsar.Stop();
        
        HelpModuleDrag.Instance.EndScalingSequence();
    }

    private void HighlightBuyShip()
    {
        Init("buyship");
        HelpModuleDrag.Instance.ScaleAtPositionRotateHead(m_addShipButton);
    }
    
    public void HighlightBuyButton()
    {
        Init("buybutton");
        HelpModuleDrag.Instance.ScaleAtPositionRotateHead(m_buyButton);
    }

    public void HighlightBattleButton()
    {
        // The target is optional in the scene. When it is missing, the whole highlight is skipped,
        // including Init.
        if (m_fithButton != null)
        {
            Init("battlebutton");
            HelpModuleDrag.Instance.ScaleAtPositionRotateHead(m_fithButton);
        }
    }
    
    public void HighlightBuildButton()
    {
        Init("buildbutton");
        HelpModuleDrag.Instance.ScaleAtPositionRotateHead(m_buildButton);
    }

    private void HighlightTechButton()
    {
        Init("techtree");
        HelpModuleDrag.Instance.ScaleAtPosition(m_techtreeButton);
    }
    
    public void HighlightShipyardButton()
    {
        if (m_goToShipYardButton != null)
        {
            Init("shipyard");
            HelpModuleDrag.Instance.ScaleAtPosition(m_goToShipYardButton);
        }
            
    }

    /// <summary>
    /// Only the pulsar is set up here; HelpModuleDrag is not called.
    /// </summary>
    internal void HighlightBuySlot()
    {
        Init("buySlot");
    }

    internal void HighlightRightArrow()
    {
        Init("rightArrow");
    }

    internal void HighlightBuildAccept()
    {
        if (m_costPanelAcceptButton != null)
        {
            Init("buildAccept");
            HelpModuleDrag.Instance.ScaleAtPosition(m_costPanelAcceptButton);
        }
    }

    public void GoToFFADQ()
    {
        Init("ffa");
        // The FFA highlight ends by itself after the StopAnimation delay.
        StartCoroutine(StopAnimation());
    }

    private IEnumerator StopAnimation()
    {
        // WaitForSeconds runs on scaled time, so if the time scale is 0 the highlight never stops.
        yield return new WaitForSeconds(6);
        StopHighlight();
    }
}
