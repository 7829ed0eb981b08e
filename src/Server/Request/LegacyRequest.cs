/*
 * Wraps a request described only by endpoint, optional parameters and popup flag, passing the raw
 * reply text to caller callbacks. A null completion callback drops the result; a null error
 * callback logs a warning with the endpoint and error code instead.
 */
using System;
using System.Collections.Generic;

namespace Server.Request
{
    public sealed class LegacyRequest : BaseRequest
    {
        private readonly Action<string> _onComplete;
        private readonly Action<string> _onError;

        public LegacyRequest(Action<string> onComplete, Action<string> onError, string urlExtension, 
            IDictionary<string, string> parameters = null, bool needsLoadingPopup = false)
        {
            _onComplete = onComplete;
            _onError = onError;
            UrlExtension = urlExtension;
            NeedsLoadingPopup = needsLoadingPopup;
            // A null parameter dictionary adds nothing.
            if (parameters != null)
            {
                AddParameters(parameters);
            }
        }

        /// <summary>
        /// Get-only, so the endpoint and popup flag are fixed for the lifetime of the instance.
        /// </summary>
        public override string UrlExtension { get; }
        public override bool NeedsLoadingPopup { get; }

        public override void OnComplete(string result)
        {
            if (_onComplete != null)
            {
                _onComplete(result);
            }
        }

        public override void OnError(string error)
        {
            if (_onError == null)
            {
                UnityEngine.Debug.LogWarning($"Request {UrlExtension} finished with error! errorCode: {error}");
            }
            else
            {
                _onError(error);
            }
        }
    }
}
