/*
 * Checks a chosen nickname and gender before sending the nickname to the server. Start prefills an
 * empty field with up to 12 characters of the games service user name, loads black and brown word
 * lists from the NickFilter resource and shows the first-time flow dialog. TryName checks gender,
 * length, spaces and the word lists in that order and stops at the first failure. Errors fade in
 * and fade out two seconds later in Update. On success it stores the gender, saves achievements
 * and sends a verification request whose failure callback shows the reason and allows another try.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Advertisement;
using Data;
using DG.Tweening;
using Extensions;
using Serializer;
using Server;
using Server.Request;
using UI;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Utils;
using Utils.GamesService;
using Utils.Localization;
using Utils.SocialService;
using Object = UnityEngine.Object;

public class NicknamePrompt : NonPersistentSingleton<NicknamePrompt>
{
    private enum LookalikeType
    {
        None, Normal, Reversed
    }
    
    private const int MinNameLength = 3;
    private const int MaxNameLength = 16;
    
    private const string LocChooseGender = "%NP_CHOOSE_GENDER%";
    private const string LocErrorTooShort = "%NP_ERROR_TOO_SHORT%";
    private const string LocErrorTooLong = "%NP_ERROR_TOO_LONG%";
    private const string LocErrorSpace = "%NP_ERROR_SPACE%";
    private const string LocErrorBlackList = "%NP_ERROR_BLACK_LIST%";
    private const string LocErrorBrownList = "%NP_ERROR_BROWN_LIST%";
    
    [SerializeField] private GameObject m_promptWindow;
    [SerializeField] private Text m_errorText;
    [SerializeField] private CanvasGroup m_errorGroup;
    private InputField _inputField;
    private float _errorTimer;
    /// <summary>
    /// True from sending the verification request until its failure callback runs; repeat
    /// submissions are ignored in the meantime.
    /// </summary>
    private bool _nicknameVerifying;
    private Genders _chosenGender;
    private List<string> _blackList = new List<string>();
    private List<string> _brownList = new List<string>();

    /// <summary>
    /// Digit and letter pairs that look alike, used to catch listed words written with digits in
    /// place of letters or the reverse.
    /// </summary>
    private readonly List<Tuple<string, string>> _lookalikeChars = new List<Tuple<string, string>>
    {
        new Tuple<string, string>("0", "o"),
        new Tuple<string, string>("1", "i"),
        new Tuple<string, string>("1", "l"),
        new Tuple<string, string>("3", "e"),
        new Tuple<string, string>("4", "a"),
        new Tuple<string, string>("5", "s"),
        new Tuple<string, string>("7", "t")
    };

    void Start()
    {
        _inputField = m_promptWindow.GetComponent<InputField>();
        if (_inputField != null && string.IsNullOrEmpty(_inputField.text) && 
            GamesServiceManager.Instance.IsLoggedIn() && Social.localUser != null)
        {
            var userName = Social.localUser.userName;
            _inputField.text = userName.Substring(0, System.Math.Min(userName.Length, 12));
        }
        
        var dict = CustomSerializer.Deserialize<Dictionary<string, List<string>>>(Resources.Load<TextAsset>("NickFilter").text);
        _blackList = dict["BlackList"];
        _brownList = dict["BrownList"];
        
        BehaviourSingleton<FirstTimeFlow>.Instance.ShowDialog();
    }

    private void NameFailed(string error, params object[] args)
    {
        m_errorText.text = BehaviourSingleton<Localizer>.Instance.Convert(error, args);
        // Every new error restarts the two-second timer, so the message stays until two seconds
        // after the latest failure.
        _errorTimer = 2f;
        m_errorGroup.DOFade(1, 0.3f).Play();
    }

    void Update()
    {
        if (_errorTimer > 0)
        {
            _errorTimer-=Time.deltaTime;
            if (_errorTimer <= 0)
            {
                m_errorGroup.DOFade(0, 0.3f).Play();
            }
        }

        if (Input.GetKeyUp(KeyCode.Escape)) AppManager.Quit();
    }

    public void SetGender(Genders gender)
    {
        _chosenGender = gender;
    }

    public void TryName()
    {
        if (_nicknameVerifying) return;
        if (_chosenGender == Genders.Unknown)
        {
            NameFailed(LocChooseGender);
            return;
        }
        var nickname = _inputField.text;
        // Length counts string characters; 3 to 16 are accepted, so a two-character name fails as
        // too short.
        if (nickname.Length < MinNameLength)
        {
            NameFailed(LocErrorTooShort);
            return;
        }
        if (nickname.Length > MaxNameLength)
        {
            NameFailed(LocErrorTooLong);
            return;
        }
        if (nickname.Contains(" "))
        {
            NameFailed(LocErrorSpace);
            return;
        }
        // The name is checked as typed, with digits turned to letters, and with letters turned to
        // digits; Any stops at the first failing form, so only one error is shown.
        if (System.Enum.GetValues(typeof(LookalikeType)).Cast<LookalikeType>()
                .Any(lookalikeType => !CheckBlackList(nickname, lookalikeType)))
            return;
        _nicknameVerifying = true;
        Singleton<PlayerData>.Instance.Gender = _chosenGender;
        BehaviourSingleton<Achievements>.Instance.Set("gender", (int)_chosenGender);
        BehaviourSingleton<Achievements>.Instance.SaveFile();
        BehaviourSingleton<ServerManager>.Instance.Send(new VerifyNicknameRequest(nickname, reason =>
        {
            NameFailed(reason);
            _nicknameVerifying = false;
        }));
        BehaviourSingleton<TrackerManager>.Instance.SendTutorialEvent(TrackEventName.TE_Tutorial_ConfirmName);
    }

    /// <summary>
    /// Returns false and shows an error when the converted name contains a black list word or
    /// exactly equals a brown list word, both ignoring case, so a brown word is allowed inside a
    /// longer name but not alone.
    /// </summary>
    private bool CheckBlackList(string input, LookalikeType type)
    {
        var output = ConvertString(input, type);
        foreach (var i in _blackList)
        {
            if (output.Contains(i, StringComparison.OrdinalIgnoreCase))
            {
                NameFailed(LocErrorBlackList, i);
                return false;
            }
        }
        
        foreach (var i in _brownList)
        {
            if (output.Equals(i, StringComparison.OrdinalIgnoreCase))
            {
                NameFailed(LocErrorBrownList, i);
                return false;
            }
        }
        return true;
    }

    private string ConvertString(string input, LookalikeType lookalikeType)
    {
        switch (lookalikeType)
        {
            case LookalikeType.None:
                return input;
            case LookalikeType.Normal:
                // Replacements run in list order over the whole string, so once 1 has become i the
                // later 1 to l pair finds nothing; d0g becomes dog.
                foreach (var i in _lookalikeChars)
                    input = input.Replace(i.Item1, i.Item2);
                return input;
            case LookalikeType.Reversed:
                // Both i and l become 1, and test becomes 7357.
                foreach (var i in _lookalikeChars) 
                    input = input.Replace(i.Item2, i.Item1);
                return input;
            default:
                throw new ArgumentOutOfRangeException("lookalikeType", lookalikeType, null);
        }
    }
}
