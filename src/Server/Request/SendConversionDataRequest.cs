/*
 * Sends conversion data as a string parameter and stores the reply in player data only when its
 * Status contains "af_status"; the optional callback runs after every completion, whether or not
 * anything was stored.
 */
using System;
using Tracking;
using Zenject;

namespace Server.Request
{
    public class SendConversionDataRequest : BaseRequest<ConversionData>
    {
        [Inject] private readonly Data.PlayerData _playerData;
        
        private readonly Action _completeCallback;

        public SendConversionDataRequest(string data, Action completeCallback = null)
        {
            _completeCallback = completeCallback;
            Parameters["data"] = data;
        }

        public override string UrlExtension => "SendConversionData";

        protected override void OnComplete(ConversionData response)
        {
            // A null response or a null Status makes the chain not equal true, so nothing is
            // stored in those cases.
            if (response?.Status?.Contains("af_status") == true)
            {
                _playerData.ConversionData = response;
            }
            _completeCallback?.Invoke();
        }
    }
}
