/*
 * Overrides Url with a fixed absolute address plus UrlExtension, and runs the given success
 * callback, if any, when the call completes; errors are ignored.
 */
using System;
using UnityEngine;

namespace Server.Request
{
    public class CheckVersionRequest : BaseRequest
    {
        private readonly Action _onSuccess;

        public CheckVersionRequest(Action onSuccess)
        {
            _onSuccess = onSuccess;
        }

        public override string UrlExtension
        {
            get { return "CheckVersion"; }
        }

        public override string Url
        {
            get { return "https://game-backend.example//" + UrlExtension; }
        }

        public override void OnComplete(string result)
        {
            _onSuccess?.Invoke();
        }

        public override void OnError(string error)
        {
        }
    }
}
