/*
 * Checks a nickname with the server: the literal reply "true" means it was accepted, and any other
 * reply is read as an integer code. On acceptance the nickname is stored, the first-time flow
 * moves to its after-flow state, ships are loaded and a load popup is shown, in that order. On
 * rejection, code 11 selects "%NICKNAME_TAKEN%" and any other code "%INVALID_NICKNAME%", and that
 * key goes to the optional failure callback.
 */
using System;
using Zenject;

namespace Server.Request
{
    public class VerifyNicknameRequest : BaseRequest
    {
        private readonly Action<string> _onNameFailed;

        [Inject] private readonly ServerManager _serverManager;
        [Inject] private readonly UI.Popup.PopupManager _popupManager;
        [Inject] private readonly FirstTimeFlow _firstTimeFlow;
        [Inject] private readonly Data.PlayerData _player;
        private readonly string _nickname;

        public VerifyNicknameRequest(string nickname, Action<string> onNameFailed)
        {
            _onNameFailed = onNameFailed;
            _nickname = nickname;
            Parameters["nickname"] = _nickname;
        }

        public override string UrlExtension => "VerifyNickname";

        public override bool NeedsLoadingPopup => true;

        public override void OnComplete(string result)
        {
            // Exact, case-sensitive comparison with the string "true".
            if (result.Equals("true"))
            {
                _player.Nickname = _nickname;
                _firstTimeFlow.SetState(FlowState.AfterFlow);
                _serverManager.LoadShips();
                _popupManager.ShowLoadPopup();
            }
            else
            {
                string msg = Convert.ToInt32(result) == 11 ? "%NICKNAME_TAKEN%" : "%INVALID_NICKNAME%";
                _onNameFailed?.Invoke(msg);
            }
        }

        public override void OnError(string error)
        {
        }
    }
}
