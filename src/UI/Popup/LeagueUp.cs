/*
 * Announces that the player entered a league, showing its logo and localized name, and offers a
 * share button that posts a caption and the league image link through the social service.
 * EnterLeague must run before Share, since Share reads the league it stores.
 */
using System;
using Data;
using Facebook.Unity;
using Leagues;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Utils.SocialService;
using Zenject;

namespace UI.Popup
{
    public class LeagueUp : Popup
    {
        [SerializeField] private Image _leagueImage;
        [SerializeField] private Text _leagueName;
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _shareButton;
        
        /// <summary>
        /// Takes two arguments: the localized league entrance title and the localized league name.
        /// </summary>
        [SerializeField] private string _shareCaptionStringFormat = "{0} {1}";

        [Inject] private Localizer _localizer;
        [Inject] private PlayerData _playerData;
        [Inject] private Settings _settings;
        [Inject] private SocialManager _socialManager;

        private LeagueSettings _league;

        private void Awake()
        {
            _closeButton.onClick.AddListener(Close);
            _shareButton.onClick.AddListener(Share);
        }

        public void EnterLeague(LeagueSettings league)
        {
            int number = _settings.LeagueConfig.Leagues.IndexOf(league);
            // The league's index in the league list also picks its logo name from leagueLogos, so
            // the two lists must stay in the same order.
            var sprite = Resources.Load<Sprite>("LeagueLogos/" + _settings.leagueLogos[number]);
            // If the sprite is not found, the image keeps whatever sprite it already had.
            if (sprite != null)
            {
                _leagueImage.sprite = sprite;
            }

            _leagueName.text = _localizer.Convert(league.NameKey);
            _league = league;
            // Sharing needs a Facebook login, so the share button is hidden without one.
            if (!FB.IsLoggedIn)
                _shareButton.gameObject.SetActive(false);
        }
        
        private void Share()
        {
            var leagueNameKeyLocalized = BehaviourSingleton<Localizer>.Instance.Convert(_league.NameKey);
            var leagueImageLink = _league.ImageUrl;
            var shareCaption = string.Format(
                _shareCaptionStringFormat,
                BehaviourSingleton<Localizer>.Instance.Convert("%LEAGUE_ENTRANCE_TITLE%"),
                leagueNameKeyLocalized
            );

            // The button is hidden before sharing, so each popup shares at most once.
            _shareButton.gameObject.SetActive(false);
            _socialManager.SocialService.Share(shareCaption, leagueImageLink, leagueNameKeyLocalized);
        }
    }
}
