/*
 * Drives the intro screen. It hides the tap prompt and loading spinner on wake, sends a unique
 * intro event, quits on Escape, and shows one popup when the biller has queued products. A guest
 * start and a successful social login both mark the intro as shown and close the doors, but only
 * the guest path also calls the server login. A failed social login just hides the load popup. The
 * social login listener is attached in Awake and detached in OnDestroy.
 */
using System.Runtime.CompilerServices;
using Advertisement;
using Data;
using DG.Tweening;
using JetBrains.Annotations;
using Server;
using Server.Request;
using UI.Popup;
using UnityEngine;
using UnityEngine.Purchasing;
using Utils;
using Zenject;

public class IntroAnimator : MonoBehaviour
{
    [SerializeField] Animator m_tapToContinue;
    [SerializeField] GameObject m_loadingCircle;

    [Inject] readonly ServerManager _serverManager;
    [Inject] readonly PopupManager _popupManager;
    [Inject] readonly Biller _biller;

    private bool _isIapsPopupShown;

    void Awake()
    {
        EventManager.Attach<SocialLoginEvent>(OnFBLogin);
        m_loadingCircle.SetActive(false);
        m_tapToContinue.gameObject.SetActive(false);
    }

    void Start()
    {
        BehaviourSingleton<TrackerManager>.Instance.SendEventUnique(TrackEventName.TE_IntroSceneEnter);
    }

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape)) AppManager.Quit();

        // The flag shows the popup only once for this object, even while products stay queued on
        // later frames.
        if (!_isIapsPopupShown && _biller.HasEnqueuedProducts)
        {
            _popupManager.ShowOkPopup("", "%IAP_INTRO%");
            _isIapsPopupShown = true;
        }
    }

    void OnDestroy()
    {
        EventManager.Detach<SocialLoginEvent>(OnFBLogin);
    }

    [UsedImplicitly]
    public void LoginGuest()
    {
        PlayerPrefs.SetString("NewShip", "");
        LetsStartGame();
        BehaviourSingleton<TrackerManager>.Instance.SendEvent(TrackEventName.TE_StartButton);
    }
    
    [UsedImplicitly]
    public void LoginSocial()
    {
        _popupManager.ShowSocialNetworkSelectPopup();
    }
    
    private void OnFBLogin(SocialLoginEvent e)
    {
        if (!e.Success)
        {
            _popupManager.HideLoadPopup();
            return;
        }
        PrepareStartGame();
    }

    private void LetsStartGame()
    {
        PrepareStartGame();
        _serverManager.Login();
    }

    private void PrepareStartGame()
    {
        PlayerPrefs.SetInt("IntroShown", 1);
        PlayerPrefs.Save();
        BehaviourSingleton<UI.Doors>.Instance.Close();
    }
}
