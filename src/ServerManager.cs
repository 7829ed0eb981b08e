/*
 * Acts as the game's client for its REST backend. It logs the player in as guest, Facebook or VK,
 * loads the session payload into PlayerData and the injected services, and sends POST requests for
 * ships, battles, purchases, offers, cheats and rewards. Almost every request starts from
 * GetBaseParameters, which supplies the session id and config hash, and is wrapped in a
 * BaseRequest or LegacyRequest. It then runs through the CreatePostRequest coroutine, which sends
 * it with BestHTTP, resends on timeouts and turns numeric error bodies into popups or relogins
 * through ParseErrors. Login must run first: SessionLoaded stores the session id that later
 * requests carry, then sends GetConfigRequest, whose completion clears the in-progress flags and
 * runs the caller's callback. Response callbacks mostly read a JSON dictionary, write PlayerData
 * fields and broadcast the result through EventManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BestHTTP;
using Data;
using Data.Modules;
using Data.Purchases;
using Data.ReferredItems;
using Data.SpecialOffer;
using Newtonsoft.Json.Linq;
using Server;
using Server.Request;
using UI;
using Serializer;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;
using Zenject;
using Purchases;
using Tracking;
using Utils;
using Utils.GamesService;
using Utils.Localization;
using Utils.SocialService;
using Debug = UnityEngine.Debug;

/// <summary>
/// Every request runs as a coroutine started with StartCoroutine on this component, so a request
/// lives only as long as this object stays active.
/// </summary>
public class ServerManager : BehaviourSingleton<ServerManager>, IServerManager
{
    /// <summary>
    /// When set in the inspector, FetchBattle skips the server entirely and loads a random enemy
    /// ship from the Resources folder "EnemyShips".
    /// </summary>
    [SerializeField] private bool m_useLocalEnemies;
    /// <summary>
    /// Read-only to code through UseLocalConfig; this class itself does not branch on it.
    /// </summary>
    [SerializeField] private bool m_useLocalConfig;
    /// <summary>
    /// Network limits that CreatePostRequest reads again on every attempt, so inspector changes
    /// affect the next request.
    /// </summary>
    [SerializeField] private RestAPIPropertiesData _restAPIProperties;

    /// <summary>
    /// Serializable so Unity shows and saves the private fields in the inspector, while the
    /// getter-only properties keep them read-only for code.
    /// </summary>
    [Serializable]
    class RestAPIPropertiesData
    {
        public int ConnectionTimeout
        {
            get { return connectionTimeout; }
        }
        public int RequestTimeout
        {
            get { return requestTimeout; }
        }
        public int RequestAttemptsCount
        {
            get { return requestAttemptsCount; }
        }
        public int MaxRedirects
        {
            get { return maxRedirects; }
        }

        /// <summary>
        /// Seconds allowed to open the connection, applied through TimeSpan.FromSeconds to
        /// HTTPRequest.ConnectTimeout.
        /// </summary>
        [SerializeField] private int connectionTimeout = 12;
        /// <summary>
        /// Seconds allowed for the whole request, applied to HTTPRequest.Timeout.
        /// </summary>
        [SerializeField] private int requestTimeout = 12;
        /// <summary>
        /// Number of sends per CreatePostRequest call when attempts time out. With 3, the first two
        /// timeouts resend, and the third shows the connection error popup.
        /// </summary>
        [SerializeField] private int requestAttemptsCount = 3;
        /// <summary>
        /// Passed to HTTPRequest.MaxRedirects; IsOutOfRedirects compares the request's
        /// RedirectCount against this limit.
        /// </summary>
        [SerializeField] private int maxRedirects = 3;
    }

    /// <summary>
    /// Zenject fills these readonly fields by reflection, so they are null until the container has
    /// injected this component.
    /// </summary>
    [Inject] private readonly Data.Fetchers.GameResourceFetcher _gameResourceFetcher;
    [Inject] private readonly SpecialOffers.SpecialOfferService _specialOfferService;
    [Inject] private readonly MatchmakingService _matchmakingService;
    [Inject] private readonly DailyQuests.DailyQuestService _dailyQuestService;
    [Inject] private readonly Services.ShipTrialService _shipTrialService;
    [Inject] private readonly ExchangeService _exchangeService;
    [Inject] private readonly Campaign.CampaignService _campaignService;
    [Inject] private readonly UI.Popup.PopupManager _popupManager;
    [Inject] private readonly ShipService _shipService;
    /// <summary>
    /// Also used to inject dependencies into each request object before it is sent, in Send and
    /// RefreshAfterCheat.
    /// </summary>
    [Inject] private readonly DiContainer _container;
    [Inject] private readonly PlayerData _playerData;
    [Inject] private readonly Localizer _localizer;
    [Inject] private readonly Shipyard _shipyard;
    [Inject] private readonly Biller _biller;
    [Inject] private readonly SocialManager _socialManager;
    [Inject] private readonly FirstTimeFlow _firstTimeFlow;

    /// <summary>
    /// Endpoint names, also listed in _urlExtensionExceptions so their success bodies are logged
    /// only by length.
    /// </summary>
    private const string GetConfig = "GetConfig";
    private const string GetShipData = "GetShipData";

    /// <summary>
    /// Suffix for config names; ModuleConfigName, for example, becomes "newModuleConfig-2-0".
    /// </summary>
    public const string Version = "2-0";
    /// <summary>
    /// PlayerPrefs key that holds the generated device id between runs.
    /// </summary>
    public const string Device = "device";
    public const string ModuleConfigName = "newModuleConfig-" + ServerManager.Version;
    public const string LootTablesConfigName = "newLootTablesConfig-" + ServerManager.Version;

    /// <summary>
    /// HTTP redirect statuses. A final response with one of these after the redirect limit counts
    /// as running out of redirects.
    /// </summary>
    private readonly int[] _redirectCodes = {301, 302, 303, 307, 308};
    /// <summary>
    /// ProcessDataString logs only the body length for these endpoints instead of the full text.
    /// </summary>
    private readonly string[] _urlExtensionExceptions = { GetConfig, GetShipData };

    /// <summary>
    /// Filled lazily by GetDeviceId and reused for the lifetime of this object.
    /// </summary>
    private string _deviceId;
    /// <summary>
    /// Last identity built by GetLoginParams. It carries a conflict-resolve code across repeated
    /// logins with an equal identity.
    /// </summary>
    private AuthParams _defaultLoginResolve = new AuthParams();
    /// <summary>
    /// Sent as "configHash" with every request. Awake loads it from PlayerPrefs and SetConfigHash
    /// replaces it.
    /// </summary>
    private string _configHash = string.Empty;
    /// <summary>
    /// Filled by the asynchronous callback started in Awake and sent as "adId" at login. A login
    /// before that callback fires sends an empty string.
    /// </summary>
    private string _advertisingId = string.Empty;

    /// <summary>
    /// Set when a login starts. Cleared when GetConfigRequest completes after the session loads, or
    /// when a social login fails or is cancelled.
    /// </summary>
    public bool IsLoginInProgress { get; private set; }
    /// <summary>
    /// Set by SocialLogout. Cleared after the follow-up guest session and config load finish, and
    /// also by any SessionLoaded completion.
    /// </summary>
    public bool IsLogoutInProgress { get; private set; }

    /// <summary>
    /// Starts with an empty handler so Invoke needs no null check. Raised each time ParseErrors
    /// handles an error body.
    /// </summary>
    public event Action ErrorInResponseOccurred = () => { };
    /// <summary>
    /// Replaced as a whole from the login payload's "retentionBattles" array when that key is
    /// present; otherwise earlier entries stay.
    /// </summary>
    public List<RetentionBattleData> RetentionBattles { get; } = new List<RetentionBattleData>();

    private static void Log(string message)
    {
        Debug.Log(message);
    }

    private static void LogWarning(string message)
    {
        Debug.LogWarning(message);
    }

    /// <summary>
    /// Returns a per-install id: the cached value first, then PlayerPrefs, and only then a new one.
    /// A new id is the hash code of a fresh Guid written as a decimal string, such as "-123456789",
    /// so it holds 32 bits. It is saved to PlayerPrefs so later runs send the same id.
    /// </summary>
    private string GetDeviceId()
    {
        if (_deviceId == null)
        {
            if (PlayerPrefs.HasKey(Device))
            {
                _deviceId = PlayerPrefs.GetString(Device);
            }
            else
            {
                _deviceId = Guid.NewGuid().GetHashCode().ToString();
                PlayerPrefs.SetString(Device, _deviceId);
            }
        }

        return _deviceId;
    }

    /// <summary>
    /// With MaxConnectionPerServer at 1, BestHTTP queues requests to the backend on a single
    /// connection, so they are sent one after another.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        HTTPManager.MaxConnectionPerServer = 1;
        Log("Server url https://game-server.example");

        // The stored hash is loaded only while the field is still empty. When nothing is stored,
        // the literal "empty" becomes the default.
        if (string.IsNullOrEmpty(_configHash))
        {
            _configHash = PlayerPrefs.GetString("configHash", "empty");
        }

        // The id arrives later through this callback, and _advertisingId stays empty until it
        // fires.
        Application.RequestAdvertisingIdentifierAsync((id, trackingEnabled, msg) =>
        {
            _advertisingId = id;
            Debug.Log($"advertising: id={id}, trackingEnabled={trackingEnabled}, msg={msg}");
        });
    }

    //LOGIN---------------------------------------------------------------------

    public void Login()
    {
        // Starts a login with conflict code 0 through the stored login type.
        Login(0);
    }

    /// <summary>
    /// Chooses the flow from the login type stored in PlayerPrefs. A missing type or any value
    /// other than Facebook or Vkontakte falls to guest login. The conflict code is passed on to
    /// GetLoginParams.
    /// </summary>
    public void Login(int conflictResolveCode)
    {
        LoginType loginType = GetLoginType();
        IsLoginInProgress = true;

        switch (loginType)
        {
            case LoginType.Facebook:
                FacebookLogin(conflictResolveCode);
                break;
            case LoginType.Vkontakte:
                VkLogin(conflictResolveCode);
                break;
            default:
                GuestLogin(null, conflictResolveCode);
                break;
        }
    }

    /// <summary>
    /// Runs when the server reports an invalid VK token. It clears the social service's token
    /// before restarting the VK flow with code 0.
    /// </summary>
    private void VkRelogin()
    {
        _socialManager.SocialService.ResetToken();
        VkLogin();
    }

    /// <summary>
    /// GuestLogin, OnLoggedInVk and OnLoggedInFacebook each write the "loginType" key, so this is
    /// false only before any of them has run.
    /// </summary>
    public bool IsLoginTypeExists()
    {
        return PlayerPrefs.HasKey("loginType");
    }

    /// <summary>
    /// The stored int is cast straight back to LoginType, so an unknown number becomes an undefined
    /// enum value that Login treats as guest.
    /// </summary>
    public LoginType GetLoginType()
    {
        if (!PlayerPrefs.HasKey("loginType"))
            return LoginType.Guest;

        return (LoginType) PlayerPrefs.GetInt("loginType");
    }

    /// <summary>
    /// Handles the AuthenticationServer response. A conflict result shows the conflict popup and
    /// returns before anything is stored. Otherwise the payload is copied into PlayerData and the
    /// services, and the config is requested. Keys read with the indexer ("id", "conversion",
    /// "sessionID", "nickname", "rating", "serverTime", "timeOfLastGainedFreeBundle",
    /// "rerollForAdCount", "rerollForAdCooldownEnd", "purchaseCount", "achievements") must exist,
    /// because a missing key throws and stops the rest. Keys read through TryGetValue are optional.
    /// </summary>
    private void SessionLoaded(string playerDataJson, Action onComplete = null)
    {
        object responseValue;
        Dictionary<string, object> playerData = ParsePlayerData(playerDataJson);

        // When the payload has no auth result, no conflict check is made and loading continues.
        if (playerData.TryGetValue(AuthResult.AuthResultKey, out responseValue))
        {
            AuthResult authResult = ParseAuthResult(responseValue.ToString());
            switch (authResult.AuthState)
            {
                case AuthResult.State.Success:
                    // Logs out of the game service only when the server asks for it and the games
                    // service manager reports that logout is possible.
                    if (authResult.ActionOnSuccessCode == AuthResult.OnSuccessGameServiceLogout && GamesServiceManager.Instance.LogoutIsPossible())
                    {
                        GamesServiceManager.Instance.Logout();
                    }
                    break;
                case AuthResult.State.Conflict:
                {
                    // Returning here skips storing the session id and sending GetConfigRequest, so
                    // IsLoginInProgress stays true while the conflict popup is shown.
                    if (Doors.Instance.IsClosed)
                        Doors.Instance.Open();
                    
                    _popupManager.ShowLoginConflictPopup(authResult);
                    return;
                }
            }
        }

        _playerData.PlayerId = playerData["id"].ToString();

        // The "conversion" key must exist, but its value may be null, in which case ConversionData
        // is left unchanged.
        object conversion = playerData["conversion"];

        if (conversion != null)
        {
            _playerData.ConversionData = CustomSerializer.Deserialize<ConversionData>(conversion.ToString());
        }

        _playerData.SessionId = (string) playerData["sessionID"];
        Log("Got sessionID");
        _playerData.Nickname = (string) playerData["nickname"];

        _gameResourceFetcher.FetchCredits(playerData);
        _gameResourceFetcher.FetchCelestium(playerData);
        _gameResourceFetcher.FetchChips(playerData);
        _gameResourceFetcher.FetchGoldChips(playerData);
        _gameResourceFetcher.FetchLevel(playerData, true);
        _gameResourceFetcher.FetchExperience(playerData);

        _playerData.Rating = Convert.ToInt32(playerData["rating"]);
        _playerData.ServerTime = Convert.ToInt64(playerData["serverTime"]);

        // Typed TryGetValue overload that gives the value as a string, which is then parsed with
        // Convert.ToInt64.
        if (playerData.TryGetValue("timeOfNextRewardForFriends", out string timeOfNextRewardForFriendsValue))
        {
            _playerData.TimeOfNextRewardForFriends = Convert.ToInt64(timeOfNextRewardForFriendsValue);
        }

        _playerData.TimeOfLastGainedFreeBundle = Convert.ToInt64(playerData["timeOfLastGainedFreeBundle"]);
        _playerData.RerollForAdCount = Convert.ToInt32(playerData["rerollForAdCount"]);
        _playerData.RerollForAdCooldownEnd = Convert.ToInt64(playerData["rerollForAdCooldownEnd"]);

        if (playerData.ContainsKey("techList"))
        {
            _playerData.SetTechUnlocks(CustomSerializer.Deserialize<List<string>>(playerData["techList"].ToString()), true);
        }

        // The key is required, but a null value keeps the previous PurchaseCount.
        if (playerData["purchaseCount"] != null)
        {
            _playerData.PurchaseCount = Convert.ToInt32(playerData["purchaseCount"]);
        }

        // The list is cleared only when a new array arrives, so a payload without the key keeps
        // the entries from the previous session.
        if (playerData.TryGetValue("retentionBattles", out JArray retentionBattlesArray))
        {
            RetentionBattles.Clear();
            RetentionBattles.AddRange(retentionBattlesArray.ToObject<List<RetentionBattleData>>());
        }

        bool parsed = playerData.TryGetValue("lastLoginTime", out responseValue);
        if (parsed)
            _playerData.LastLoginTime = Convert.ToInt64(responseValue);

        parsed = playerData.TryGetValue("creationTime", out responseValue);
        if (parsed)
            _playerData.CreationTime = Convert.ToInt64(responseValue);

        parsed = playerData.TryGetValue("ffaCD", out responseValue);
        if (parsed)
            _playerData.FfaTimer = Convert.ToInt64(responseValue);

        parsed = playerData.TryGetValue("ffaShips", out responseValue);
        // The value is cast to string, so the server must send this list as a JSON string rather
        // than a nested array.
        if (parsed)
            _playerData.FfaShips = CustomSerializer.Deserialize<List<string>>((string)responseValue);

        if (playerData.TryGetValue("specialOfferDataResponses", out responseValue))
        {
            _specialOfferService.ParseData((string) responseValue);
        }

        // Each of these helpers writes its PlayerData field only when its key is present. A JSON
        // value that deserializes to null becomes a new empty object.
        FetchPurchasesData(playerData);
        FetchFreeOffersData(playerData);
        FetchReferredItemsData(playerData);
        FetchModulesData(playerData);

        _gameResourceFetcher.FetchBoosterInfo(playerData);
        _gameResourceFetcher.FetchGalacticCoordinatesInfo(playerData);

        if (playerData.TryGetValue("campaigns", out string campaignJson))
        {
            _campaignService.ParseCampaignData(campaignJson);
        }

        if (playerData.TryGetValue("shipTrialData", out string shipTrialDataJson))
        {
            _shipTrialService.SetTrialData(shipTrialDataJson);
        }

        // Required key: if "achievements" is missing, the indexer throws and login stops before
        // the config request.
        Achievements.Instance.DeserializeData((string) playerData["achievements"]);

        if (playerData.TryGetValue("dailyQuest", out responseValue))
        {
            _dailyQuestService.UpdateData((string) responseValue);
        }

        if (playerData.TryGetValue("classBattleData", out responseValue))
        {
            _matchmakingService.UpdateData((string) responseValue);
        }

        if (playerData.TryGetValue("exchangeData", out responseValue))
        {
            _exchangeService.UpdateData((string) responseValue);
        }

        if (playerData.TryGetValue("adData", out responseValue))
        {
            _playerData.SetAdData(Deserialize<Advertisement.AdData>((string) responseValue));
        }

        if (playerData.TryGetValue("shipSchemes", out responseValue))
        {
            _playerData.ShipSchemes = CustomSerializer.Deserialize<ShipSchemesData>((string) responseValue);
        }

        if (playerData.TryGetValue("tutorialData", out responseValue))
        {
            var tutorialData = CustomSerializer.Deserialize<TutorialData>((string) responseValue);
            // A tutorial value that deserializes to null is replaced with a fresh TutorialData, so
            // later reads never see null here.
            _playerData.TutorialData = tutorialData ?? new TutorialData();
        }

        ParseMoneySpent(playerData);

        // The config request comes after every field above is set. Only its completion clears the
        // progress flags and runs onComplete, so callers such as OnVkSessionLoaded and
        // GetFriendsData run once the config has loaded.
        Send(new GetConfigRequest(() =>
        {
            IsLoginInProgress = false;
            IsLogoutInProgress = false;
            onComplete?.Invoke();
        }));

        // Open popups are closed only after the first-time flow is complete, so popups from that
        // flow stay open.
        if (_firstTimeFlow.IsCompleted())
        {
            _popupManager.CloseAllOpenedPopups();
        }

        Log($"LOGGING !!! Player: {_playerData.Nickname} Level: {_playerData.PlayerLevel} " +
            $"Player Rating: {_playerData.Rating}");

        // Sent right after the config request is queued, so listeners run before the config
        // response arrives.
        EventManager.Send(new LoginCompleted());
    }

    private T Deserialize<T>(string input)
    {
        return CustomSerializer.Deserialize<T>(input);
    }

    private Dictionary<string, object> ParsePlayerData(string input)
    {
        return CustomSerializer.Deserialize<Dictionary<string, object>>(input);
    }

    private AuthResult ParseAuthResult(string input)
    {
        return CustomSerializer.Deserialize<AuthResult>(input);
    }

    /// <summary>
    /// Sets MoneySpent only when the typed lookup succeeds; 0f is passed to the extension as its
    /// fallback value.
    /// </summary>
    private void ParseMoneySpent(Dictionary<string, object> data)
    {
        if (data.TryGetValue("moneySpent", out float moneySpent, 0f))
        {
            _playerData.MoneySpent = moneySpent;
        }
    }

    /// <summary>
    /// Loads the ship list unless the first-time flow is still waiting at its nickname step.
    /// </summary>
    public void ContinueLogin()
    {
        if (BehaviourSingleton<FirstTimeFlow>.Instance.GetCurrentState() != FlowState.Nickname)
        {
            LoadShips();
        }
    }

    /// <summary>
    /// Adds the advertising id and Unity's RuntimePlatform as an integer string, then posts to
    /// "AuthenticationServer". No base parameters are added, since there is no session yet. The
    /// passed dictionary is changed in place.
    /// </summary>
    private void LoadSessionKey(Dictionary<string, string> parameters, Action onComplete = null)
    {
        parameters["adId"] = _advertisingId;
        parameters["platform"] = ((int) Application.platform).ToString();

        StartCoroutine(CreatePostRequest(parameters, "AuthenticationServer", result =>
        {
            SessionLoaded(result, onComplete);
        }));
    }

    /// <summary>
    /// Switching platforms is asynchronous, so the VK login continues from the SwitchPlatform
    /// callback only when the active platform differs.
    /// </summary>
    public void VkLogin(int conflictResolveCode = 0)
    {
        IsLoginInProgress = true;
        if (_socialManager.Platform != SocialServicePlatform.Vkontakte)
        {
            _socialManager.SwitchPlatform(SocialServicePlatform.Vkontakte, () => VkLoginInternal(conflictResolveCode));
            return;
        }

        VkLoginInternal(conflictResolveCode);
    }

    /// <summary>
    /// An existing VK session goes straight to the server login. The social login's second and
    /// third callbacks both only clear IsLoginInProgress.
    /// </summary>
    private void VkLoginInternal(int conflictResolveCode = 0)
    {
        if (_socialManager.SocialService.IsLoggedIn)
        {
            OnLoggedInVk(conflictResolveCode);
        }
        else
        {
            _socialManager.SocialService.Login(
                () => OnLoggedInVk(conflictResolveCode),
                () => IsLoginInProgress = false,
                () => IsLoginInProgress = false);
        }
    }

    /// <summary>
    /// Vkontakte is saved as the login type before the server call, so a later Login() takes the VK
    /// path even if this request fails. Only parameter keys are logged, not their values.
    /// </summary>
    private void OnLoggedInVk(int conflictResolveCode = 0)
    {
        Log("OnLoggedIn " + _socialManager.SocialService.UserId);
        PlayerPrefs.SetInt("loginType", (int) LoginType.Vkontakte);

        Dictionary<string, string> loginParams =
            GetLoginParams(LoginType.Vkontakte, conflictResolveCode).ToDictionary();

        Log("Login params: " + string.Join(", ", loginParams.Keys));

        LoadSessionKey(loginParams, OnVkSessionLoaded);
    }

    /// <summary>
    /// Runs as the completion of the config load. It clears the flag and loads friends before
    /// announcing the successful social login.
    /// </summary>
    private void OnVkSessionLoaded()
    {
        IsLoginInProgress = false;
        GetFriendsData();

        EventManager.Send<SocialLoginEvent>(new SocialLoginEvent() {Success = true});
    }

    /// <summary>
    /// Same platform switch as VkLogin, but Facebook adds an init step through FacebookInit.
    /// </summary>
    public void FacebookLogin(int conflictResolveCode = 0)
    {
        IsLoginInProgress = true;
        if (_socialManager.Platform != SocialServicePlatform.Facebook)
        {
            _socialManager.SwitchPlatform(SocialServicePlatform.Facebook,
                () => FacebookInit(conflictResolveCode));
        }
        else
        {
            FacebookInit(conflictResolveCode);
        }
    }

    /// <summary>
    /// Initializes the Facebook service once; later calls skip straight to the login step.
    /// </summary>
    public void FacebookInit(int conflictResolveCode = 0)
    {
        if (!_socialManager.SocialService.IsInitialized)
        {
            _socialManager.SocialService.Init(() => FacebookLoginInternal(conflictResolveCode));
        }
        else
        {
            FacebookLoginInternal(conflictResolveCode);
        }
    }

    /// <summary>
    /// When already logged in, the success event is sent right after the server login starts, not
    /// after it finishes. A cancelled social login falls back to GuestLogin.
    /// </summary>
    private void FacebookLoginInternal(int conflictResolveCode = 0)
    {
        if (_socialManager.SocialService.IsLoggedIn)
        {
            OnLoggedInFacebook(conflictResolveCode);
            
            EventManager.Send<SocialLoginEvent>(new SocialLoginEvent() {Success = true});
            _socialManager.SocialService.ActivateApp();
        }
        else
        {
            _socialManager.SocialService.Login(
                () =>
                {
                    EventManager.Send<SocialLoginEvent>(new SocialLoginEvent() {Success = true});
                    OnLoggedInFacebook(conflictResolveCode);
                },
                () =>
                {
                    IsLoginInProgress = false;
                    EventManager.Send<SocialLoginEvent>(new SocialLoginEvent() {Success = false});
                },
                () =>
                {
                    EventManager.Send<SocialLoginEvent>(new SocialLoginEvent() {Success = false, Canceled = true});
                    // Cancelling keeps the player playable by starting a guest login, which stores
                    // Guest as the login type.
                    GuestLogin();
                });
        }
    }

    /// <summary>
    /// Unlike the VK path, the completion here is GetFriendsData directly. IsLoginInProgress is
    /// cleared by the GetConfigRequest completion in SessionLoaded.
    /// </summary>
    private void OnLoggedInFacebook(int conflictResolveCode = 0)
    {
        PlayerPrefs.SetInt("loginType", (int) LoginType.Facebook);

        Log("OnLoggedIn " + _socialManager.SocialService.UserId);

        Dictionary<string, string> loginParams =
            GetLoginParams(LoginType.Facebook, conflictResolveCode).ToDictionary();

        Log("Login params: " + string.Join(", ", loginParams.Keys));

        LoadSessionKey(loginParams, GetFriendsData);
    }

    /// <summary>
    /// The login type is read before the asynchronous friend lookup, so the request uses the type
    /// that was active when this was called. An empty friend list sends no request.
    /// </summary>
    private void GetFriendsData()
    {
        LoginType loginType = GetLoginType();
        _socialManager.SocialService.GetFriends(friendIds =>
        {
            if (friendIds.Count == 0)
            {
                return;
            }

            Send(new GetFriendDataRequest(loginType, friendIds));
        });
    }

    private void ShipUploaded(int slot, int buildIndex)
    {
        EventManager.Send<ShipUploadCompleteEvent>(new ShipUploadCompleteEvent(slot, buildIndex));
    }

    private void ShipBuildRemoved(int slot, int buildIndex)
    {
        EventManager.Send<ShipBuildClearEvent>(new ShipBuildClearEvent(slot, buildIndex));
    }

    private void ShipBuildCopied(int slot, int from, int to)
    {
        EventManager.Send<ShipBuildCopyEvent>(new ShipBuildCopyEvent(slot, from, to));
    }

    /// <summary>
    /// Posts a ship build. Whatever the response contains, completion raises
    /// ShipUploadCompleteEvent. battleReady goes as bool.ToString(), so "True" or "False".
    /// </summary>
    public void UploadShip(string ship, int slot, bool battleReady, int buildIndex)
    {
        Dictionary<string, string> parameters = GetBaseParameters();
        parameters["buildIndex"] = buildIndex.ToString();
        parameters["data"] = ship;
        parameters["slot"] = slot.ToString();
        parameters["battleReady"] = battleReady.ToString();
        StartCoroutine(CreatePostRequest(parameters, "UploadShip", r => ShipUploaded(slot, buildIndex)));
    }

    /// <summary>
    /// Uses the same completion as UploadShip, so listeners get a ShipUploadCompleteEvent for a
    /// build switch too.
    /// </summary>
    public void ChangeActiveBuild(int slot, bool battleReady, int buildIndex)
    {
        Dictionary<string, string> parameters = GetBaseParameters();
        parameters["buildIndex"] = buildIndex.ToString();
        parameters["slot"] = slot.ToString();
        parameters["battleReady"] = battleReady.ToString();
        StartCoroutine(CreatePostRequest(parameters, "ChangeActiveBuild", r => ShipUploaded(slot, buildIndex)));
    }

    /// <summary>
    /// Completion raises ShipBuildClearEvent and ignores the response body.
    /// </summary>
    public void ClearBuild(int slot, int buildIndex)
    {
        Dictionary<string, string> parameters = GetBaseParameters();
        parameters["buildIndex"] = buildIndex.ToString();
        parameters["slot"] = slot.ToString();
        StartCoroutine(CreatePostRequest(parameters, "ClearBuild", _ => ShipBuildRemoved(slot, buildIndex)));
    }

    /// <summary>
    /// Source and destination build indices are sent under separate keys; completion raises
    /// ShipBuildCopyEvent with both.
    /// </summary>
    public void CopyBuild(int slot, int from, int to)
    {
        Dictionary<string, string> parameters = GetBaseParameters();
        parameters["sourceBuildIndex"] = from.ToString();
        parameters["destinationBuildIndex"] = to.ToString();
        parameters["slot"] = slot.ToString();
        StartCoroutine(CreatePostRequest(parameters, "CopyBuild", _ => ShipBuildCopied(slot, from, to)));
    }

    /// <summary>
    /// Goes through Send, so the request is injected and given the session parameters first.
    /// </summary>
    public void PurchaseShip(string blueprint, int slot, bool isLockedPurchase = false)
    {
        Send(new BuyShipRequest(blueprint, slot, isLockedPurchase));
    }

    /// <summary>
    /// The response is ignored; on completion the local special offer data is set to null.
    /// </summary>
    public void CheatResetSpecialOffers()
    {
        StartCoroutine(CreatePostRequest(GetBaseParameters(), "CheatResetSpecialOffers",
            s => { _specialOfferService.UpdateSpecialOffersData(null); }));
    }

    /// <summary>
    /// Uses the loading popup, and replaces GalaxyExplorationData with the deserialized response.
    /// </summary>
    public void CheatAddGalacticCoordinates(string id)
    {
        var parameters = GetBaseParameters();
        parameters["coordinatesId"] = id;
        StartRequest(parameters, "CheatAddGalacticCoordinates", true, response =>
        {
            _playerData.GalaxyExplorationData = CustomSerializer.Deserialize<GalaxyExploration.GalaxyExplorationData>(response);
        });
    }

    /// <summary>
    /// Clears FfaBattleResultsReceived before sending, so code polling the flag waits for this
    /// call's result.
    /// </summary>
    public void EnterFFABattle()
    {
        FfaBattleResultsReceived = false;
        Dictionary<string, string> parameters = GetBaseParameters();
        StartCoroutine(CreatePostRequest(parameters, "EnterFFABattle", FFAResultsIn));
    }

    /// <summary>
    /// Any exception while deserializing or reading ffaCD, including a null result, is swallowed
    /// and leaves FfaBattleResultsReceived false.
    /// </summary>
    private void FFAResultsIn(string result)
    {
        try
        {
            FfaBattleResultData = CustomSerializer.Deserialize<FFADataTorlevik>(result);
            _playerData.FfaTimer = FfaBattleResultData.ffaCD;
            FfaBattleResultsReceived = true;
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The raw response string goes straight to ShipService.SetShips. GetShipData is in the logging
    /// exception list, so only its length is logged.
    /// </summary>
    public void LoadShips()
    {
        Dictionary<string, string> parameters = GetBaseParameters();
        StartCoroutine(CreatePostRequest(parameters, GetShipData, _shipService.SetShips));
    }

    /// <summary>
    /// Set only by FFAResultsIn, together with the received flag.
    /// </summary>
    public FFADataTorlevik FfaBattleResultData { get; private set; }
    public bool FfaBattleResultsReceived { get; private set; }

    /// <summary>
    /// Picks a random text asset from Resources/EnemyShips and broadcasts its text as the enemy
    /// ship.
    /// </summary>
    private void SendLocalShipToBattle()
    {
        EventManager.Send(new EnemyShipLoaded(Resources.LoadAll<TextAsset>("EnemyShips/").GetRandomItem().text));
    }

    public bool UseLocalEnemies { get { return m_useLocalEnemies; } }

    public bool UseLocalConfig { get { return m_useLocalConfig; } }

    /// <summary>
    /// Sends a cheat, then on success runs a fresh T request to refresh client state before
    /// CheatCompleteEvent(true). A failure sends CheatCompleteEvent(false) with the error text. The
    /// type goes as its integer value.
    /// </summary>
    public void Cheat<T>(CheatType type, string id = "", int value = 0) where T : BaseRequest, new()
    {
        Dictionary<string, string> parameters = GetBaseParameters();
        parameters["type"] = ((int)type).ToString();
        parameters["id"] = id;
        parameters["value"] = value.ToString();
        StartRequest(parameters, "Cheat", true, response => StartCoroutine(RefreshAfterCheat(new T(), response)),
            error => EventManager.Send(new Cheats.CheatCompleteEvent(false, error)));
    }

    /// <summary>
    /// yield return on the nested coroutine waits for the refresh request to finish before the
    /// completion event is sent.
    /// </summary>
    private IEnumerator RefreshAfterCheat(BaseRequest request, string message)
    {
        _container.Inject(request);
        request.AddParameters(GetBaseParameters());
        yield return StartCoroutine(CreatePostRequest(request));
        EventManager.Send(new Cheats.CheatCompleteEvent(true, message));
    }

    /// <summary>
    /// With UseLocalEnemies set, no request is made. Only true flags are sent, each as "true";
    /// false ones are left out, not sent as "false".
    /// </summary>
    public void FetchBattle(int slot, bool isPractice = false, bool isReroll = false, bool isForAd = false,
        bool free = false)
    {
        if (UseLocalEnemies)
        {
            SendLocalShipToBattle();
            return;
        }

        Dictionary<string, string> parameters = GetBaseParameters();
        parameters["slot"] = slot.ToString();
        if (isPractice)
        {
            parameters["practice"] = "true";
        }

        if (isReroll)
        {
            parameters["reroll"] = "true";
        }

        if (isForAd)
        {
            parameters["ad"] = "true";
        }

        if (free)
        {
            parameters["free"] = "true";
        }

        StartCoroutine(CreatePostRequest(parameters, "FindLeagueOpponent", OpponentFound));
    }

    /// <summary>
    /// Handles the FindLeagueOpponent response. A null response or a null opponent shows the
    /// no-opponent popup. "empty" falls back to a local enemy ship. Otherwise currency, reroll data
    /// and offers are updated before EnemyShipLoaded is sent.
    /// </summary>
    private void OpponentFound(string result)
    {
        Dictionary<string, object> response = CustomSerializer.Deserialize<Dictionary<string, object>>(result);

        if (response == null)
        {
            LogWarning("OpponentFound response is null!");
            OnOpponentNotFound();
            return;
        }

        // The "opponent" key must exist; a missing key throws instead of reaching the null check
        // below.
        string opponent = (string) response["opponent"];
        if (opponent == null)
        {
            LogWarning("OpponentFound opponent is null!");
            OnOpponentNotFound();
            return;
        }

        if (opponent == "empty")
        {
            SendLocalShipToBattle();
            return;
        }

        if (response.ContainsKey("newHardValue"))
        {
            _playerData.HardCurrency = Convert.ToInt32(response["newHardValue"]);
        }

        // Optional fields default to 0 when absent, so the event gets a reroll price of 0 and a
        // rating of 0.
        int nextRerollPrice = 0;
        if (response.TryGetValue("nextRerollPrice", out var value))
        {
            nextRerollPrice = Convert.ToInt32(value);
        }

        if (response.TryGetValue("rerollForAdCount", out value))
        {
            _playerData.RerollForAdCount = Convert.ToInt32(value);
        }

        if (response.TryGetValue("rerollForAdCooldownEnd", out value))
        {
            _playerData.RerollForAdCooldownEnd = Convert.ToInt64(value);
        }

        if (!response.TryGetValue("rating", out int rating))
        {
            rating = 0;
        }

        FetchPurchasesData(response);
        FetchFreeOffersData(response);

        EventManager.Send(new EnemyShipLoaded(opponent, nextRerollPrice, rating));
    }

    /// <summary>
    /// Stores Guest as the login type before posting, so later Login() calls stay on the guest
    /// path. It does not set IsLoginInProgress itself; Login does.
    /// </summary>
    public void GuestLogin(Action onComplete = null, int conflictResolveCode = 0)
    {
        PlayerPrefs.SetInt("loginType", (int) LoginType.Guest);

        Dictionary<string, string> loginParams =
            GetLoginParams(LoginType.Guest, conflictResolveCode).ToDictionary();

        Log("Login params: " + string.Join(", ", loginParams.Keys));

        LoadSessionKey(loginParams, onComplete);
    }

    /// <summary>
    /// Builds the login identity. The known PlayerId is used once a session has existed, otherwise
    /// the device id. The game service id is added only when logged in with a non-null id. A social
    /// token is added only when the requested type matches the active social platform and that
    /// platform is logged in. The conflict code is then reconciled with _defaultLoginResolve.
    /// </summary>
    private AuthParams GetLoginParams(LoginType loginType, int conflictResolveCode = 0)
    {
        var loginParams = new AuthParams();

        // Any platform other than Google Play Games or Game Center keeps GameServiceType.None.
        GameServiceType gameServicesType = GameServiceType.None;
        switch (GamesServiceManager.Instance.Platform)
        {
            case GamesServicePlatform.GooglePlayGames:
                gameServicesType = GameServiceType.GPGS;
                break;
            case GamesServicePlatform.GameCenter:
                gameServicesType = GameServiceType.GC;
                break;
        }

        string gameServicesId = GamesServiceManager.Instance.GetUserId();

        if (_playerData.PlayerId != null)
            loginParams.PlayerId = _playerData.PlayerId;
        else
            loginParams.DeviceId = GetDeviceId();

        if (GamesServiceManager.Instance.IsLoggedIn() && gameServicesId != null)
        {
            loginParams.GameServiceType = gameServicesType;
            loginParams.GameServiceId = gameServicesId;
        }

        if (loginType == LoginType.Vkontakte && _socialManager.Platform == SocialServicePlatform.Vkontakte &&
            _socialManager.SocialService.IsLoggedIn)
        {
            loginParams.SocialType = SocialType.Vkontakte;
            loginParams.SocialToken = _socialManager.SocialService.Token;
        }

        if (loginType == LoginType.Facebook && _socialManager.Platform == SocialServicePlatform.Facebook &&
            _socialManager.SocialService.IsLoggedIn)
        {
            loginParams.SocialType = SocialType.Facebook;
            loginParams.SocialToken = _socialManager.SocialService.Token;
        }

        // When AuthParams.Equals reports the same identity as last time, the stored code is
        // reused; it is replaced by conflictResolveCode only while it still equals
        // AuthResult.ConflictNotResolved. A different identity takes conflictResolveCode and
        // becomes the new stored value.
        if (_defaultLoginResolve.Equals(loginParams))
        {
            if (_defaultLoginResolve.ConflictResolveCode == AuthResult.ConflictNotResolved)
                _defaultLoginResolve.ConflictResolveCode = conflictResolveCode;

            loginParams.ConflictResolveCode = _defaultLoginResolve.ConflictResolveCode;
        }
        else
        {
            loginParams.ConflictResolveCode = conflictResolveCode;
            _defaultLoginResolve = loginParams;
        }

        return loginParams;
    }

    /// <summary>
    /// Changes only the in-memory hash sent with later requests; Awake reads the value from the
    /// PlayerPrefs key "configHash".
    /// </summary>
    public void SetConfigHash(string hash)
    {
        _configHash = hash;
    }

    /// <summary>
    /// The raw response goes to ShipService.SetTimers.
    /// </summary>
    public void FetchTimers()
    {
        Dictionary<string, string> parameters = GetBaseParameters();

        StartCoroutine(CreatePostRequest(parameters, "GetTimers", _shipService.SetTimers));
    }

    public void UnlockTech(string module, bool onlyHard, bool blackMarket, Action onSuccess = null)
    {
        Send(new UnlockTechRequest(module, onlyHard, blackMarket, onSuccess));
    }

    /// <summary>
    /// Completion stores the list in PlayerData and broadcasts it.
    /// </summary>
    public void LoadLeaderboard()
    {
        Dictionary<string, string> parameters = GetBaseParameters();

        StartCoroutine(CreatePostRequest(parameters, "GetLeaderboard", LeaderboardsLoaded));
    }

    private void LeaderboardsLoaded(string result)
    {
        List<LeaderBoardItem> leaderboard = CustomSerializer.Deserialize<List<LeaderBoardItem>>(result);

        _playerData.Leaderboard = leaderboard;

        EventManager.Send<LeaderboardLoadedEvent>(new LeaderboardLoadedEvent {Leaderboard = leaderboard});
    }

    /// <summary>
    /// Sends the store receipt, product id, platform, device id and shipyard slot for server
    /// verification. A transport or connection failure goes to OnPurchaseVerificationFailed.
    /// </summary>
    public void VerifyPurchase(Biller.PurchaseDataClass purchase)
    {
        Dictionary<string, string> parameters = GetBaseParameters();

        parameters["platform"] = purchase.Platform;
        parameters["bundle"] = purchase.Product.definition.id;
        parameters["purchaseID"] = purchase.Product.receipt;
        // Reads the slot from the ShipyardUI singleton, so that UI instance must exist when a
        // purchase is verified.
        parameters["currentShownSlot"] = NonPersistentSingleton<ShipyardUI>.Instance.BuyIntoSlot.ToString();
        parameters["deviceID"] = GetDeviceId();
        StartCoroutine(CreatePostRequest(parameters, "PurchaseVerificator", result => OnPurchaseVerified(purchase, result), result => OnPurchaseVerificationFailed(purchase)));
    }

    /// <summary>
    /// Applies a verified purchase. Success false registers the purchase for retry and shows a sync
    /// popup whose button calls Login. Otherwise currencies, techs, referred items, offers and
    /// trial data are updated, and BundlePurchaseEvent reports the reward as differences from the
    /// previous values.
    /// </summary>
    private void OnPurchaseVerified(Biller.PurchaseDataClass purchase, string result)
    {
        Dictionary<string, object> response = CustomSerializer.Deserialize<Dictionary<string, object>>(result);
        // "success" is required and must be a bool, or the cast throws.
        bool success = (bool) response["success"];
        string bundle = "invalid";
        if (response.ContainsKey("bundle"))
        {
            bundle = (string) response["bundle"];
        }

        Log(string.Format("+++billing: success: {0} / bundle: {1}", success, bundle));
        if (success == false)
        {
            _biller.RegisterItemForRetry(purchase);
            _popupManager.ShowErrorPopup("%SYNC_ERROR%", "%SYNC_ERROR_MESSAGE%", "%SYNC_ERROR_OK%",
                new Action(this.Login));
            EventManager.Send(new BundlePurchaseFailedEvent(bundle, BundlePurchaseFailureReason.PotentialOutOfSync));
            return;
        }

        // When the keys are absent, firstVerify defaults to true and ncFirstVerify to false.
        bool firstVerify = true;
        if (response.ContainsKey("firstVerify"))
        {
            firstVerify = Convert.ToBoolean(response["firstVerify"]);
        }

        bool ncFirstVerify = false;
        if (response.ContainsKey("ncFirstVerify"))
        {
            ncFirstVerify = Convert.ToBoolean(response["ncFirstVerify"]);
        }

        FetchPurchasesData(response);

        // Values are captured before applying the response so the reward is the difference. For
        // example, soft 100 with newSoftValue 600 gives Soft 500, and a missing key gives 0.
        int oldSoft = _playerData.SoftCurrency;
        int oldHard = _playerData.HardCurrency;
        int newSoft = _playerData.SoftCurrency;
        int newHard = _playerData.HardCurrency;

        if (response.ContainsKey("newSoftValue"))
        {
            newSoft = Convert.ToInt32(response["newSoftValue"]);
        }

        if (response.ContainsKey("newHardValue"))
        {
            newHard = Convert.ToInt32(response["newHardValue"]);
        }

        Log(string.Format("+++billing: old soft: {0} -> new soft {1} / old hard: {2} -> {3}", oldSoft, newSoft,
            oldHard, newHard));

        _playerData.SoftCurrency = newSoft;
        _playerData.HardCurrency = newHard;

        // Techs in the new list that were not in the list read before SetTechUnlocks are reported
        // as newly unlocked modules.
        List<string> unlockedTechs = new List<string>();
        if (response.ContainsKey("techList"))
        {
            var oldTechs = _playerData.GetTechUnlocks();
            _playerData.SetTechUnlocks(CustomSerializer.Deserialize<List<string>>(response["techList"].ToString()), false);
            foreach (var technology in _playerData.GetTechUnlocks())
            {
                if (!oldTechs.Contains(technology))
                {
                    unlockedTechs.Add(technology);
                }
            }
        }

        FetchReferredItemsData(response);    

        var chestsAmount = 0;
        if (response.ContainsKey("chestsAmount"))
        {
            chestsAmount = Convert.ToInt32(response["chestsAmount"]);
        }

        var ships = new List<string>();
        if (response.ContainsKey("shipsIds"))
        {
            ships = CustomSerializer.Deserialize<List<string>>(response["shipsIds"].ToString());
        }

        var modifications = new List<string>();
        if (response.ContainsKey("modificationsIds"))
        {
            modifications = CustomSerializer.Deserialize<List<string>>(response["modificationsIds"].ToString());
        }

        // For bundles that are special offers, "specialOfferDataResponses" is read with the
        // indexer, so it must be present. The ship list is then reloaded.
        if (bundle != null && Settings.Instance.SpecialOffers.GetSpecialOffer(bundle) != null)
        {
            var specialOfferDataResponsesJson = (string) response["specialOfferDataResponses"];
            _specialOfferService.ParseData(specialOfferDataResponsesJson);

            LoadShips();
        }

        if (response.ContainsKey("shipTrialData"))
        {
            _shipTrialService.SetTrialData(response["shipTrialData"] as string);
        }

        ParseMoneySpent(response);

        // The purchase count is increased locally rather than read from the response.
        _playerData.PurchaseCount++;
        _biller.OnPurchaseSuccess(purchase);

        EventManager.Send(new BundlePurchaseEvent(bundle, purchase.Product.transactionID, firstVerify, ncFirstVerify,
            new BundlePurchaseReward()
            {
                Soft = newSoft - oldSoft,
                Hard = newHard - oldHard,
                Modules = unlockedTechs,
                Ships = ships,
                Modifications = modifications,
                ChestsAmount = chestsAmount
            }));
    }

    /// <summary>
    /// The purchase is also registered for retry here, and the failure event carries the product id
    /// as the bundle.
    /// </summary>
    private void OnPurchaseVerificationFailed(Biller.PurchaseDataClass purchase)
    {
        _biller.RegisterItemForRetry(purchase);
        EventManager.Send(new BundlePurchaseFailedEvent(purchase.Product.definition.id, BundlePurchaseFailureReason.ServerVerificationError));
    }

    public void BuySlot()
    {
        Dictionary<string, string> parameters = GetBaseParameters();

        StartCoroutine(CreatePostRequest(parameters, "BuySlot", SlotBought));
    }

    /// <summary>
    /// Computes spend as old minus new. For example, soft 1000 with newSoftValue 750 gives SoftUsed
    /// 250. A missing key means no change and 0 used. PlayerData currencies are not updated here.
    /// </summary>
    private void SlotBought(string result)
    {
        var response = CustomSerializer.Deserialize<Dictionary<string, object>>(result);

        int newSoft = _playerData.SoftCurrency;
        int newHard = _playerData.HardCurrency;

        if (response.ContainsKey("newSoftValue"))
        {
            newSoft = Convert.ToInt32(response["newSoftValue"]);
        }

        if (response.ContainsKey("newHardValue"))
        {
            newHard = Convert.ToInt32(response["newHardValue"]);
        }

        int softUsed = _playerData.SoftCurrency - newSoft;
        int hardUsed = _playerData.HardCurrency - newHard;

        var slotPurchaseEvent = new Events.Purchase.ShipyardSlotPurchaseEvent()
        {
            Success = (bool) response["success"],
            NewHardValue = newHard,
            NewSoftValue = newSoft,
            SoftUsed = softUsed,
            HardUsed = hardUsed,
        };

        EventManager.Send(slotPurchaseEvent);
    }

    /// <summary>
    /// Fire-and-forget upload with no completion callback.
    /// </summary>
    internal void SaveAchievements(string data)
    {
        var parameters = GetBaseParameters();
        parameters["achievements"] = data;
        StartCoroutine(CreatePostRequest(parameters, "UploadAchievements", null));
    }

    /// <summary>
    /// Common entry point for typed requests: inject dependencies, add session parameters, then
    /// post. The Retry helper in CreatePostRequest comes back here with the same request object, so
    /// injection and base parameters are applied again before each resend.
    /// </summary>
    public void Send(BaseRequest request)
    {
        _container.Inject(request);

        var parameters = GetBaseParameters();
        request.AddParameters(parameters);

        StartCoroutine(CreatePostRequest(request));
    }

    /// <summary>
    /// Wraps the dictionary, endpoint and callbacks in a LegacyRequest. It returns the enumerator
    /// without running it, so callers must pass it to StartCoroutine.
    /// </summary>
    private IEnumerator CreatePostRequest(IDictionary<string, string> parameters, string urlExtension, Action<string> onComplete, Action<string> onError = null)
    {
        var request = new LegacyRequest(onComplete, onError, urlExtension, parameters);
        return CreatePostRequest(request);
    }

    /// <summary>
    /// Sends one request, with up to RequestAttemptsCount sends when attempts time out. A finished
    /// response goes through redirect and error checks, then an empty-body check, and only then to
    /// OnComplete. Any other outcome shows the connection error popup and calls OnError. The
    /// loading popup, when requested, is shown for the whole loop.
    /// </summary>
    private IEnumerator CreatePostRequest(BaseRequest baseRequest)
    {
        Log($"Start Request By URL : {baseRequest.UrlExtension}; t={Time.realtimeSinceStartup}");
        if (baseRequest.NeedsLoadingPopup)
        {
            _popupManager.ShowLoadPopup();
        }

        // This counter belongs to this coroutine only; Retry starts a new coroutine through Send
        // with a full budget of its own.
        int requestAttemptsCount = _restAPIProperties.RequestAttemptsCount;

        while (requestAttemptsCount > 0)
        {
            // A new HTTPRequest is built for each attempt, with every parameter added as a UTF-8
            // form field.
            var httpRequest = new HTTPRequest(new Uri(baseRequest.Url), HTTPMethods.Post);

            foreach (var kvp in baseRequest.GetParameters())
            {
                httpRequest.AddField(kvp.Key, kvp.Value, Encoding.UTF8);
            }

            httpRequest.ConnectTimeout = TimeSpan.FromSeconds(_restAPIProperties.ConnectionTimeout);
            httpRequest.Timeout = TimeSpan.FromSeconds(_restAPIProperties.RequestTimeout);
            httpRequest.MaxRedirects = _restAPIProperties.MaxRedirects;

            httpRequest.SetHeader("Content-Type", "text/plain; charset=utf-8");
            httpRequest.AddHeader("Id", Settings.Instance.bundleIdHACK);
            httpRequest.AddHeader("Versioncode", Settings.Instance.bundleVersionCode);
            // The User-Agent text tells the server whether the request body is gzip-compressed.
            httpRequest.SetHeader("User-Agent", baseRequest.CompressRequest ? "BestHTTP; gzip" : "BestHTTP");

            // Custom "gzip" header asking for a compressed response; Decompress looks for a "gzip"
            // header on the response.
            if (baseRequest.CompressResponse)
                httpRequest.SetHeader("gzip", "gzip");

            // Steps the request's enumerator once per frame until BestHTTP finishes, so the
            // coroutine waits without blocking the main thread.
            httpRequest.Send();
            while (httpRequest.MoveNext())
            {
                yield return null;
            }

            var state = httpRequest.State;
            LogComplete(httpRequest, baseRequest);

            if (state == HTTPRequestStates.Error)
            {
                LogWarning($"exception was: {httpRequest.Exception}");
            }

            // Decoded before the state branches so the error path can pass the body to OnError. It
            // is empty when there is no response.
            var responseText = Decompress(httpRequest.Response);
            if (state == HTTPRequestStates.Finished)
            {
                // When the redirect limit is reached, a retry popup is shown and the loop ends
                // without calling either callback.
                if (IsOutOfRedirects(httpRequest))
                {
                    _popupManager.ShowErrorPopup("%ERROR_NET_CONNECTION%", "%ERROR_NET_CONNECTION_NOT_REACHED%",
                        "%RETRY%", Retry);
                    break;
                }

                // A true result means the body was an error code already handled with a popup or
                // relogin. OnError still gets the raw body.
                if (ParseErrors(responseText, Retry))
                {
                    ErrorInResponseOccurred.Invoke();
                    baseRequest.OnError(responseText);
                    break;
                }

                LogSuccess(baseRequest, responseText);

                // An empty body not allowed by the request uses the request's own RetriesLeft,
                // separate from the timeout budget, and resends. Once that is used up, a sync
                // popup offers Login. Neither callback runs in this case.
                if (string.IsNullOrEmpty(responseText) && !baseRequest.AllowEmptyResponse)
                {
                    if (baseRequest.RetriesLeft > 0)
                    {
                        baseRequest.RetriesLeft -= 1;
                        Retry();
                    }
                    else
                    {
                        _popupManager.ShowErrorPopup("%SYNC_ERROR%", "%SYNC_ERROR_MESSAGE%", "%SYNC_ERROR_OK%", Login);
                    }

                    break;
                }

                baseRequest.OnComplete(responseText);
                break;
            }
            else if (state == HTTPRequestStates.TimedOut || state == HTTPRequestStates.ConnectionTimedOut)
            {
                // Only timeouts use up an attempt and loop. With the default of 3, the first two
                // timeouts resend, and the third falls through to the error popup like any other
                // failed state.
                requestAttemptsCount -= 1;
                if (requestAttemptsCount > 0)
                {
                    continue;
                }
            }

            // Reached for errors, aborts and the last timeout. The doors are opened if closed
            // before the connection popup is shown.
            if (Doors.Instance.IsClosed)
                Doors.Instance.Open();

            _popupManager.ShowErrorPopup("%ERROR_NET_CONNECTION%", "%ERROR_NET_CONNECTION_NOT_REACHED%",
                "%RETRY%", Retry);
            baseRequest.OnError(responseText);
            break;
        }

        // Runs after every break. A retry started from a popup is a separate coroutine that shows
        // its own loading popup.
        if (baseRequest.NeedsLoadingPopup)
        {
            _popupManager.HideLoadPopup();
        }

        // Local function capturing baseRequest. It logs and resends the same request through Send,
        // which starts a new coroutine.
        void Retry()
        {
            Log(baseRequest.UrlExtension + " reattempt!");
            Send(baseRequest);
        }
    }

    /// <summary>
    /// True only when the request was redirected, its RedirectCount equals MaxRedirects, and the
    /// final status is still a redirect code. With a limit of 3, a third redirect answered by 302
    /// counts. No response gives false.
    /// </summary>
    private bool IsOutOfRedirects(HTTPRequest request)
    {
        var response = request.Response;
        if (response == null)
            return false;

        return request.IsRedirected &&
               request.RedirectCount == request.MaxRedirects &&
               response.StatusCode.EqualsAnyOf(_redirectCodes);
    }

    /// <summary>
    /// Logs the endpoint, final state, time, and, when a response exists, its status code and
    /// Content-Length.
    /// </summary>
    private void LogComplete(HTTPRequest request, BaseRequest baseRequest)
    {
        var response = request.Response;

        var responseInfo = string.Empty;
        if (response != null)
        {
            responseInfo = $"sc={response.StatusCode}; Content-Length={response.GetFirstHeaderValue("Content-Length")}";
        }

        Log($"Request {baseRequest.UrlExtension} " +
            $"completed; s={request.State}; " +
            $"t={Time.realtimeSinceStartup:F2}; {responseInfo}");
    }

    private void LogSuccess(BaseRequest baseRequest, string data)
    {
        Log($"Request {baseRequest.UrlExtension} success; " +
            $"t={Time.realtimeSinceStartup:F2}; {ProcessDataString(data, baseRequest)}");
    }

    /// <summary>
    /// Returns an empty string when there is no response or no data. Without the "gzip" header the
    /// text is returned as BestHTTP decoded it. Otherwise the data is unzipped only when GZipUtil
    /// detects gzip content, and decoded as UTF-8 text when it does not.
    /// </summary>
    private string Decompress(HTTPResponse response)
    {
        if (response == null)
            return string.Empty;

        if (!response.HasHeader("gzip"))
            return response.DataAsText;

        byte[] data = response.Data;
        if (data == null || data.Length == 0)
            return string.Empty;

        if (GZipUtil.IsGZipped(data))
        {
            return GZipUtil.Unzip(response.Data);
        }

        return Encoding.UTF8.GetString(data);
    }

    /// <summary>
    /// Builds the log summary of a success body. Null and empty bodies get fixed messages. Requests
    /// with LogResponse off, and endpoints in _urlExtensionExceptions, log only the length. An
    /// exception during these checks falls through to logging the full body.
    /// </summary>
    private string ProcessDataString(string input, BaseRequest request)
    {
        try
        {
            if (input == null)
                return "dataString is null.";

            if (input.Length == 0)
                return "dataString is empty.";

            if (!request.LogResponse || request.UrlExtension.EqualsAnyOf(_urlExtensionExceptions))
            {
                return $"dataString length = {input.Length}.";
            }
        }
        catch (Exception)
        {
        }

        return "dataString: " + input;
    }

    /// <summary>
    /// Treats the body as an error when it contains "&lt;html", mapped to UNEXPECTED_SERVER_ERROR,
    /// or when it parses as a whole integer code. A JSON or other non-numeric body makes
    /// Convert.ToInt32 throw, which is caught and returns false, so the caller treats it as a
    /// normal response.
    /// </summary>
    private bool ParseErrors(string s, Action retryRequest)
    {
        try
        {
            int errorCode = s.Contains("<html")
                ? ErrorCodeData.UNEXPECTED_SERVER_ERROR
                : Convert.ToInt32(s);
            Log($"error {errorCode}");

            switch (errorCode)
            {
                case ErrorCodeData.UPDATE_REQUIRED:
                    _popupManager.ShowUpdateRequiredPopup();
                    break;
                case ErrorCodeData.SESSION_NOT_FOUND_CODE:
                    _popupManager.ShowErrorPopup("%OUTDATED_ERROR%", "%RELOAD_SHIPYARD%", "%RELOAD%", Login);
                    break;
                case ErrorCodeData.VKONTAKTE_TOKEN_NOT_VALID:
                    VkRelogin();
                    break;
                case ErrorCodeData.FACEBOOK_ACCOUNT_DOES_NOT_EXIST:
                    GuestLogin();
                    break;
                case ErrorCodeData.BATTLE_ALREADY_REGISTERED:
                    _popupManager.ShowErrorPopup("%BATTLE_REGISTERED%", "%BATTLE_REGISTERED_MESSAGE%", "%RELOAD%", Login);
                    break;
                case ErrorCodeData.CONFIG_IS_OUTDATED:
                    _popupManager.ShowErrorPopup("%OUTDATED_ERROR%", "%RELOAD_SHIPYARD%", "%RELOAD%", Login);
                    break;
                case ErrorCodeData.INVALID_NICK:
                // Nickname errors return false, so the code string reaches the request's
                // OnComplete for the caller to handle.
                case ErrorCodeData.NICK_TAKEN:
                    return false;
                case ErrorCodeData.UNEXPECTED_SERVER_ERROR:
                    _popupManager.ShowErrorPopup("%ERROR_UNEXPECTED%", "%ERROR_UNEXPECTED_MESSAGE%", "%RETRY%", retryRequest);
                    break;
                case ErrorCodeData.MAINTENANCE:
                    _popupManager.ShowErrorPopup("%MAINTENANCE%", "%MAINTENANCE_MESSAGE%", "%RETRY%", retryRequest);
                    break;
                case ErrorCodeData.FACEBOOK_TOKEN_NOT_VALID:
                    // The first callback passed to RefreshCurrentAccessToken does nothing. The
                    // second stores Guest as the login type and logs in again. The third shows a
                    // login-failed popup whose button calls Login.
                    _socialManager.SocialService.RefreshCurrentAccessToken(() => { },
                        () =>
                        {
                            PlayerPrefs.SetInt("loginType", (int) LoginType.Guest);
                            Login();
                        }, () =>
                        {
                            _popupManager.ShowErrorPopup("%LOGIN_FAILED%",
                                "%FB_LOGIN_FAILED%", "%SYNC_ERROR_OK%", Login);
                        });
                    break;
                case ErrorCodeData.OpponentNotFound:
                    OnOpponentNotFound();
                    break;
                default:
                {
                    _popupManager.ShowErrorPopup("%SYNC_ERROR%", "%SYNC_ERROR_MESSAGE%", "%SYNC_ERROR_OK%", Login);
                    break;
                }
            }

            // Every handled code opens the doors and returns true, so CreatePostRequest raises
            // ErrorInResponseOccurred and calls OnError.
            Doors.Instance.Open();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    //OTHER METHODS---------------------------------------------------------------

    public void OpenSpecialOfferChest(string bundleId, Action<IEnumerable<StarterPackData>> onSuccess)
    {
        var parameters = GetBaseParameters();
        parameters["bundleId"] = bundleId;

        StartCoroutine(CreatePostRequest(parameters, "OpenSpecialOfferChest", result =>
        {
            var responseToken = CustomSerializer.Deserialize<Dictionary<string, object>>(result);
            if (!(bool)responseToken["success"])
            {
                return;
            }

            int newHardValue = Convert.ToInt32(responseToken["newHard"]);
            int newSoftValue = Convert.ToInt32(responseToken["newSoft"]);

            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyAccrual(newSoftValue - _playerData.SoftCurrency,
                newHardValue - _playerData.HardCurrency, false);
            
            _playerData.HardCurrency = newHardValue;
            _playerData.SoftCurrency = newSoftValue;

            var dataResponses = CustomSerializer.Deserialize<List<SpecialOfferDataResponse>>(
                responseToken["specialOfferDataResponses"].ToString());

            IEnumerable<StarterPackData> data = _specialOfferService.ConvertToSpecialOffersData(dataResponses);

            onSuccess.Invoke(data);
        }));
    }

    /// <summary>
    /// Gains are computed before the currencies are overwritten. Analytics are tracked after the
    /// event and onSuccess have run.
    /// </summary>
    public void TakeFreeBundle(Action onSuccess = null)
    {
        var parameters = GetBaseParameters();

        StartCoroutine(CreatePostRequest(parameters, "TakeFreeBundle", result =>
        {
            var responseToken = CustomSerializer.Deserialize<Dictionary<string, object>>(result);
            if (!(bool)responseToken["success"])
            {
                return;
            }

            int newHardValue = Convert.ToInt32(responseToken["newHard"]);
            int newSoftValue = Convert.ToInt32(responseToken["newSoft"]);

            int hardGain = newHardValue - _playerData.HardCurrency;
            int softGain = newSoftValue - _playerData.SoftCurrency;

            _playerData.HardCurrency = newHardValue;
            _playerData.SoftCurrency = newSoftValue;

            _playerData.TimeOfLastGainedFreeBundle =
                Convert.ToInt64(responseToken["timeOfLastGainedFreeBundle"]);

            EventManager.Send(new Events.FreeBundleTakenEvent());
            onSuccess?.Invoke();

            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyAccrual(softGain, hardGain, false);
        }));
    }

    /// <summary>
    /// The slot sent is the shipyard's current slot when the call is made, not when the response
    /// arrives. On success the ship list is reloaded.
    /// </summary>
    public void TakeReferredShip(string shipId, Action onSuccess = null)
    {
        int requestedSlotIndex = NonPersistentSingleton<ShipyardUI>.Instance.CurrentSlotIndex;

        var parameters = GetBaseParameters();
        parameters["shipId"] = shipId;
        parameters["slot"] = requestedSlotIndex.ToString();

        StartCoroutine(CreatePostRequest(parameters, "TakeReferredShip", result =>
        {
            var responseToken = CustomSerializer.Deserialize<Dictionary<string, object>>(result);
            if (!(bool)responseToken["success"])
            {
                return;
            }

            FetchReferredItemsData(responseToken);
            LoadShips();
            onSuccess?.Invoke();
        }));
    }

    /// <summary>
    /// Updates currencies, then refreshes purchases and free offers from the same response before
    /// onSuccess.
    /// </summary>
    public void OpenChestFromBundle(string bundleId, Action onSuccess = null)
    {
        var parameters = GetBaseParameters();
        parameters["bundleId"] = bundleId;

        StartCoroutine(CreatePostRequest(parameters, "OpenPurchasedChest", result =>
        {
            var responseToken = CustomSerializer.Deserialize<Dictionary<string, object>>(result);
            if (!(bool)responseToken["success"])
            {
                return;
            }

            int newHardValue = Convert.ToInt32(responseToken["newHard"]);
            int newSoftValue = Convert.ToInt32(responseToken["newSoft"]);

            BehaviourSingleton<AnalyticsManager>.Instance.TrackCurrencyAccrual(newSoftValue - _playerData.SoftCurrency,
                newHardValue - _playerData.HardCurrency, false);

            _playerData.HardCurrency = newHardValue;
            _playerData.SoftCurrency = newSoftValue;

            FetchPurchasesData(responseToken);
            FetchFreeOffersData(responseToken);
            onSuccess?.Invoke();
        }));
    }

    /// <summary>
    /// A response with success false skips both the offer update and onSuccess.
    /// </summary>
    public void CheckFreeOffers(Action onSuccess = null)
    {
        var parameters = GetBaseParameters();

        StartCoroutine(CreatePostRequest(parameters, "CheckFreeOffers", result =>
        {
            var responseToken = CustomSerializer.Deserialize<Dictionary<string, object>>(result);
            if (!(bool)responseToken["success"])
            {
                return;
            }

            FetchFreeOffersData(responseToken);
            onSuccess?.Invoke();
        }));
    }

    /// <summary>
    /// onComplete runs on failure and after a successful claim is applied. When no local FreeOffers
    /// entry matches id, the method returns after onSuccess without running onComplete. Ships are
    /// reloaded and techs replaced only when the matching offer says it contains them.
    /// </summary>
    public void TakeFreeOffer(string id, Action onSuccess = null, Action onComplete = null)
    {
        int requestedSlotIndex = NonPersistentSingleton<ShipyardUI>.Instance.CurrentSlotIndex;

        var parameters = GetBaseParameters();
        parameters["id"] = id;
        parameters["slot"] = requestedSlotIndex.ToString();

        StartCoroutine(CreatePostRequest(parameters, "TakeFreeOffer", result =>
        {
            var responseToken = CustomSerializer.Deserialize<Dictionary<string, object>>(result);
            if (!(bool)responseToken["success"])
            {
                onComplete?.Invoke();
                return;
            }

            FetchPurchasesData(responseToken);
            FetchFreeOffersData(responseToken);
            var freeOfferSettings = Settings.Instance.FreeOffers.FreeOffers.FirstOrDefault(x => x.Id == id);
            onSuccess?.Invoke();

            if (freeOfferSettings == null)
                return;
            
            if (freeOfferSettings.ShipExists)
            {
                LoadShips();
            }

            if (freeOfferSettings.ModulesExists &&
                responseToken.TryGetValue("techList", out string techsJson))
            {
                _playerData.SetTechUnlocks(CustomSerializer.Deserialize<List<string>>(techsJson), false);
            }
            
            onComplete?.Invoke();
        }));
    }

    /// <summary>
    /// Like the three helpers below, it changes its PlayerData field only when the key is present,
    /// and uses a new empty object when the JSON deserializes to null.
    /// </summary>
    private void FetchPurchasesData(Dictionary<string, object> data)
    {
        if (data.TryGetValue("purchasesData", out string purchasesDataJson))
        {
            _playerData.Purchases = CustomSerializer.Deserialize<PurchasesData>(purchasesDataJson) ?? new PurchasesData();
        }
    }

    private void FetchReferredItemsData(Dictionary<string, object> data)
    {
        if (data.TryGetValue("referredShips", out string referredShipsJson))
        {
            var shipsData = CustomSerializer.Deserialize<ReferredShipsData>(referredShipsJson);
            _playerData.ReferredShips = shipsData ?? new ReferredShipsData();
        }
    }
    
    private void FetchModulesData(Dictionary<string, object> data)
    {
        if (data.TryGetValue("modulesData", out string modulesDataJson))
        {
            _playerData.ModulesData = CustomSerializer.Deserialize<ModulesData>(modulesDataJson) ?? new ModulesData();
        }
    }

    private void FetchFreeOffersData(Dictionary<string, object> data)
    {
        if (data.TryGetValue("freeOffersData", out string freeOffersDataJson))
        {
            _playerData.FreeOffersData = CustomSerializer.Deserialize<Data.FreeOffers.FreeOffersData>(freeOffersDataJson) ?? new Data.FreeOffers.FreeOffersData();
        }
    }

    /// <summary>
    /// Logs out of the social service, then starts a guest login. The flag is cleared and the
    /// loading popup hidden only after that guest session and its config have loaded.
    /// </summary>
    internal void SocialLogout()
    {
        IsLogoutInProgress = true;
        _socialManager.SocialService.Logout(() =>
        {
            GuestLogin(() =>
            {
                IsLogoutInProgress = false;
                _popupManager.HideLoadPopup();
            });
        });
    }

    /// <summary>
    /// Returns a new dictionary each time so callers can add their own fields. A null session id or
    /// hash is sent as an empty string, which is the case before the first login.
    /// </summary>
    private Dictionary<string, string> GetBaseParameters()
    {
        return new Dictionary<string, string>
        {
            ["sessionID"] = _playerData?.SessionId ?? string.Empty,
            ["configHash"] = _configHash ?? string.Empty,
        };
    }

    /// <summary>
    /// The popup's button closes the doors and returns to the player menu scene.
    /// </summary>
    private void OnOpponentNotFound()
    {
        _popupManager.ShowErrorPopup("%ERROR%", "%NO_OPPONENT%", "%OK%", () =>
        {
            Doors.Instance.CloseAndChangeScene(SceneName.PlayerMenu, null);
        });
    }

    /// <summary>
    /// Updates hard currency and shows a gain popup only when the gain is positive. A response
    /// without "slot" throws inside the callback. The slot's claim flag is updated only when the
    /// shipyard has data for that slot.
    /// </summary>
    public void ClaimWinStreakReward(int slot)
    {
        var parameters = GetBaseParameters();
        parameters["slot"] = slot.ToString();

        StartRequest(parameters, "ClaimWinStreakReward", true, result =>
        {
            var responseToken = CustomSerializer.Deserialize<Dictionary<string, object>>(result);

            if (responseToken.TryGetValue("newHard", out int newHard, 0))
            {
                int hardGain = newHard - _playerData.HardCurrency;

                _playerData.HardCurrency = newHard;

                if (hardGain > 0)
                {
                    _popupManager.ShowHardGainPopup(hardGain, false);
                }
            }

            if (!responseToken.TryGetValue("slot", out int resultSlot, 0))
            {
                throw new Exception("Invalid response slot");
            }

            var data = _shipyard.GetSlotData(resultSlot);
            if (data != null)
            {
                responseToken.TryGetValue("winStreakReward", out bool canClaimReward, false);
                data.CanClaimWinStreakReward = canClaimReward;
                EventManager.Send(new WinStreakRewardClaimEvent());
            }
        });
    }

    /// <summary>
    /// The dailyId captured at call time is passed with the raw response to the daily quest
    /// service.
    /// </summary>
    public void GetDailyQuestReward(string dailyId)
    {
        var parameters = GetBaseParameters();
        parameters["dailyId"] = dailyId;

        StartRequest(parameters, "GetDailyQuestReward", true, result =>
        {
            _dailyQuestService.ParseRewardResponse(dailyId, result);
        });
    }

    /// <summary>
    /// Same as the LegacyRequest wrapper but starts the coroutine itself and lets the caller choose
    /// the loading popup.
    /// </summary>
    private void StartRequest(IDictionary<string, string> parameters, string urlExtension, bool useLoadingPopup, Action<string> onComplete = null, Action<string> onError = null)
    {
        var request = new LegacyRequest(onComplete, onError, urlExtension, parameters, useLoadingPopup);
        StartCoroutine(CreatePostRequest(request));
    }
}
