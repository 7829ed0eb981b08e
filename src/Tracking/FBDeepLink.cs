/*
 * On Start, asks the Facebook SDK once per app run for the link that opened the app. It does so
 * only after the wrapper is initialized and the first-time flow is complete. The URL goes to
 * ProcessDeeplink, which is also public: shop links open the shop, and an offer parameter is
 * passed to the special offer service.
 */
using System;
using System.Text.RegularExpressions;
using Facebook.Unity;
using SpecialOffers;
using UI.Popup;
using UnityEngine;
using Utils.Wrappers;
using Zenject;

namespace Tracking
{
    public class FBDeepLink : MonoBehaviour
    {
        [Inject] private FBWrapper _fbWrapper;
        [Inject] private SpecialOfferService _specialOfferService;
        [Inject] private PopupManager _popupManager;
        [Inject] private FirstTimeFlow _firstTimeFlow;

        /// <summary>
        /// _checked is static and set only after all checks pass, so a failed check lets a later
        /// Start retry, while a sent request blocks every later instance.
        /// </summary>
        private void Start() {
            if (_checked)
                return;
            
            if (!_fbWrapper.IsInitialized)
                return;
            
            if (!_firstTimeFlow.IsCompleted())
                return;
            
            _checked = true;
            FB.GetAppLink(OnAppLink);
        }

        private void OnAppLink(IAppLinkResult result) {
            Debug.Log(result?.ToString() ?? "null");

            var url = result?.Url;
            ProcessDeeplink(url);
        }

        public void ProcessDeeplink(string url) {
            if (string.IsNullOrEmpty(url))
                return;

            // The shop check and the offer lookup are independent, so one link can do both.
            if (url.StartsWith("spacearena://shop", StringComparison.Ordinal)) {
                _popupManager.ShowShop();
            }

            string offer = GetOffer(url);
            if (!string.IsNullOrEmpty(offer)) {
                _specialOfferService.UpdateSpecialOffersData(offer);
            }
        }

        /// <summary>
        /// Lookbehind returns the first alphanumeric run after offer=, so "x?offer=ab12&amp;y=1"
        /// gives "ab12", and a link without one gives null.
        /// </summary>
        public static string GetOffer(string deeplink) {
            Regex regex = new Regex(@"(?<=offer=)[A-Za-z0-9]+");
            Match match = regex.Match(deeplink);
            if (!match.Success)
                return null;

            return match.Value;
        }

        private static bool _checked;
    }
}
