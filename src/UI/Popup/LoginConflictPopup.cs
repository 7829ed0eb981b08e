/*
 * Offers a choice between two player accounts after a login conflict, then starts the chosen
 * login. SetAuthResult picks a set of localized texts from the conflict code and fills both player
 * panels. It also wires each button to open a confirm popup for that panel's player. Confirming
 * runs one of two handlers: each starts a login with its own resolve mode, closes the doors if
 * they are open and closes this popup. Each SetAuthResult call adds click listeners without
 * removing earlier ones.
 */
using JetBrains.Annotations;
using Server;
using LoginType = Server.LoginConflictResolve;
using UnityEngine;
using UnityEngine.UI;
using Utils.GamesService;
using Utils.Localization;
using Zenject;

namespace UI.Popup
{

  public class LoginConflictPopup : Popup
  {

    [SerializeField]
    private Text _conflictDescription = null;
    [SerializeField]
    private PlayerInfoPanel _firstVariantPlayerInfo = null;
    [SerializeField]
    private PlayerInfoPanel _secondVariantPlayerInfo = null;
    [SerializeField]
    private Button _firstVariantButton = null;
    [SerializeField]
    private Button _secondVariantButton = null;

    [Inject]
    private Localizer _localizer = null;
    [Inject]
    private PopupManager _popupManager = null;

    /// <summary>
    /// The two game-service codes share the device wording and the two social codes share the
    /// social wording. Any other code leaves the texts and buttons unset, yet both panels are still
    /// filled below.
    /// </summary>
    public void SetAuthResult(AuthResult authResult)
    {
      switch (authResult.ConflictCode)
      {
      case LoginConflict.GameServiceConflictWithGuest:
        PrepareViewForConflictWithGameService(authResult);
        break;

      case LoginConflict.IncorrectGameServiceForSocial:
        PrepareViewForConflictWithSocial(authResult);
        break;

      case LoginConflict.GuestConflictWithGameService:
        PrepareViewForConflictWithGameService(authResult);
        break;

      case LoginConflict.GuestConflictWithSocial:
        PrepareViewForConflictWithSocial(authResult);
        break;
      }
      // The first panel always shows ConflictPlayer and the second FirstMatchPlayer, the same
      // players the first and second buttons pass to their confirm popups.
      _firstVariantPlayerInfo.SetPlayerInfo(authResult.ConflictPlayer);
      _secondVariantPlayerInfo.SetPlayerInfo(authResult.FirstMatchPlayer);
    }

    /// <summary>
    /// The lambdas capture authResult, so a later click uses the players from this call. Confirming
    /// the first player leads to ProcessFirstVariant and confirming the second to
    /// ProcessSecondVariant.
    /// </summary>
    private void PrepareViewForConflictWithSocial(AuthResult authResult)
    {
      _conflictDescription.text = _localizer.Convert("%LOGIN_CONFLICT_WITH_SOCIAL%");
      _firstVariantPlayerInfo.SetDescription(_localizer.Convert("%LOGIN_CONFLICT_SOCIAL_FIRST_VARIANT%"));
      _secondVariantPlayerInfo.SetDescription(_localizer.Convert("%LOGIN_CONFLICT_SOCIAL_SECOND_VARIANT%"));

      _firstVariantButton.onClick.AddListener(() => _popupManager.ShowLoginConfirmPopup(authResult.ConflictPlayer, ProcessFirstVariant, null, true, true));
      _secondVariantButton.onClick.AddListener(() => _popupManager.ShowLoginConfirmPopup(authResult.FirstMatchPlayer, ProcessSecondVariant, null, true, true));
    }

    /// <summary>
    /// The button wiring is the same as in the social case; only the localization keys differ.
    /// </summary>
    private void PrepareViewForConflictWithGameService(AuthResult authResult)
    {
      _conflictDescription.text = _localizer.Convert("%LOGIN_CONFLICT_WITH_DEVICE%");
      _firstVariantPlayerInfo.SetDescription(_localizer.Convert("%LOGIN_CONFLICT_DEVICE_FIRST_VARIANT%"));
      _secondVariantPlayerInfo.SetDescription(_localizer.Convert("%LOGIN_CONFLICT_DEVICE_SECOND_VARIANT%"));

      _firstVariantButton.onClick.AddListener(() => _popupManager.ShowLoginConfirmPopup(authResult.ConflictPlayer, ProcessFirstVariant, null, true, true));
      _secondVariantButton.onClick.AddListener(() => _popupManager.ShowLoginConfirmPopup(authResult.FirstMatchPlayer, ProcessSecondVariant, null, true, true));
    }

    /// <summary>
    /// Logs in with the Manual resolve mode. The doors are closed only when IsOpen reports them
    /// open, so a closed door is left alone.
    /// </summary>
    private void ProcessFirstVariant()
    {
      BehaviourSingleton<ServerManager>.Instance.Login(LoginType.Manual);
      if (BehaviourSingleton<Doors>.Instance.IsOpen)
      {
        BehaviourSingleton<Doors>.Instance.Close(null);
      }
      Close();
    }

    private void ProcessSecondVariant()
    {
      // The games service logout is requested before the Social login request is sent.
      GamesServiceManager.Instance.Logout();
      BehaviourSingleton<ServerManager>.Instance.Login(LoginType.Social);
      if (BehaviourSingleton<Doors>.Instance.IsOpen)
      {
        BehaviourSingleton<Doors>.Instance.Close(null);
      }
      Close();
    }

  }

}
