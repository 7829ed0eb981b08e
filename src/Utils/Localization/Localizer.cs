/*
 * Loads locale dictionaries from Resources and translates text keys for the active locale, falling
 * back to the default locale and then to the key itself. The active locale id comes from the saved
 * player preference, or else from the system language through the association table. It is
 * persisted on every switch. Each switch also refreshes the static day, hour and minute suffixes
 * used by GetLocalizedTime and then broadcasts an event so that listeners re-localize their texts.
 * Awake must load the associations and locales before ApplyLocales, because switching translates
 * the suffixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Utils.Localization
{
    public class Localizer : BehaviourSingleton<Localizer>
    {
        public class LocalizeTextsEvent : EventManager.IEvent
        {
        }

        private class Locale
        {
            public readonly string Id;
            /// <summary>
            /// Maps text keys, such as "%DAY%", to translated strings from one locale file.
            /// </summary>
            public readonly Dictionary<string, string> Entries;

            public Locale(string id, Dictionary<string, string> entries)
            {
                Id = id;
                Entries = entries;
            }
        }

        public static string SelectedLocale
        {
            // The value is stored in PlayerPrefs, so it survives restarts. It reads as empty until
            // the first switch stores one.
            get => PlayerPrefs.GetString(USER_GAME_LOCALE);
            set => PlayerPrefs.SetString(USER_GAME_LOCALE, value);
        }

        public const string LocaleIdAssociationsPath = "Associations/LocalesAssociations";
        private const string USER_GAME_LOCALE = "USER_GAME_LOCALE";
        private const string LocalizationsPath = "Locales";
        private const string DEFAULT_GAME_LOCALE = "en";
        /// <summary>
        /// These are static, so every instance and every call to GetLocalizedTime shares the
        /// suffixes set by the last SwitchLocale.
        /// </summary>
        private static string DaySuffix;
        private static string HourSuffix;
        private static string MinuteSuffix;

        private LocaleIdAssociation _associations;
        private List<Locale> _locales;
        private string _activeLocaleId;

        protected override void Awake()
        {
            base.Awake();

            LoadAssociationsDictionary();
            LoadLocalizations();
            ApplyLocales();
        }

        private void ApplyLocales()
        {
            string selectedLocale = SelectedLocale;
            // With no saved choice, the system language name is mapped to a locale id through the
            // associations.
            _activeLocaleId = string.IsNullOrEmpty(selectedLocale)
                ? GetLocaleIdByAssociation(Application.systemLanguage.ToString())
                : selectedLocale;

            SwitchLocale(_activeLocaleId);
        }

        private void LoadLocalizations()
        {
            // Each text asset under the locales folder becomes one locale, and its asset name
            // becomes the locale id.
            var textAssets = Resources.LoadAll<TextAsset>(LocalizationsPath);
            _locales = textAssets
                .Select(CreateLocale)
                .ToList();
        }

        private Locale CreateLocale(TextAsset source)
        {
            var dictionary =
                Serializer.CustomSerializer.Deserialize<Dictionary<string, string>>(source.text);

            return new Locale(source.name, dictionary);
        }

        private void LoadAssociationsDictionary()
        {
            var associationsJsonAsset = Resources.Load<TextAsset>(LocaleIdAssociationsPath);
            string associationsString = null;
            if (associationsJsonAsset != null)
            {
                associationsString = associationsJsonAsset.text;
            }

            // A missing or empty associations asset falls back to a generated sample table instead
            // of failing.
            _associations = string.IsNullOrEmpty(associationsString)
                ? LocaleIdAssociation.GenerateSample()
                : Serializer.CustomSerializer.Deserialize<LocaleIdAssociation>(associationsString);
        }

        public void SwitchLocale(string id)
        {
            // A null or empty id falls back to the default locale. The chosen id is then saved as
            // the player's selection.
            _activeLocaleId = string.IsNullOrEmpty(id) ? DEFAULT_GAME_LOCALE : id;
            DaySuffix = Convert("%DAY%");
            HourSuffix = Convert("%HOUR%");
            MinuteSuffix = Convert("%MINUTE%");

            SelectedLocale = _activeLocaleId;

            EventManager.Send(new LocalizeTextsEvent());
        }

        public void SwitchLocale()
        {
            Locale locale =
                _locales.NextElementOrFirst(x => x.Id == _activeLocaleId); //_locales loaded in Awake method

            SwitchLocale(locale.Id);
        }

        /// <summary>
        /// String convert return locale value if exists
        /// </summary>
        public string Convert(string str, params object[] args)
        {
            // Translation goes through ConvertLang by association name, which maps the name back
            // to a locale id.
            return string.IsNullOrEmpty(str) == false
                ? ConvertLang(str, GetAssociationByLocaleId(_activeLocaleId), args)
                : string.Empty;
        }

        public string ConvertDefault(string str, params object[] args)
        {
            return string.IsNullOrEmpty(str) == false
                ? ConvertLang(str, GetAssociationByLocaleId(DEFAULT_GAME_LOCALE), args)
                : string.Empty;
        }

        public string ConvertLang(string id, string lang, params object[] args)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(lang))
            {
                // Text around a key is trimmed to the span from the first to the last percent
                // sign. For example, "Left: %DAY% now" looks up "%DAY%".
                int keyStart = id.IndexOf('%');
                int keyEnd = id.LastIndexOf('%');

                if (keyStart >= 0 && keyEnd > 0 && keyStart < keyEnd)
                {
                    id = id.Substring(keyStart, keyEnd - keyStart + 1);
                }
            }

            var locId = GetLocaleIdByAssociation(lang);

            var locale = _locales.FirstOrDefault(l => l.Id == locId);
            if (locale != null)
            {
                if (locale.Entries.ContainsKey(id))
                {
                    if (args == null || args.Length == 0)
                    {
                        return locale.Entries[id];
                    }
                    else
                    {
                        // When args are given, the entry is used as a format string, so its
                        // placeholders must match the args.
                        return string.Format(locale.Entries[id], args);
                    }
                }
            }

            var defaultLocale = _locales.FirstOrDefault(l => l.Id == DEFAULT_GAME_LOCALE);
            if (defaultLocale != null && defaultLocale.Entries.ContainsKey(id))
            {
                if (args == null || args.Length == 0)
                {
                    return defaultLocale.Entries[id];
                }
                else
                {
                    return string.Format(defaultLocale.Entries[id], args);
                }
            }

            // When neither locale has the key, the possibly trimmed key itself is returned,
            // percent signs included.
            return id;
        }

        private string GetAssociationByLocaleId(string id)
        {
            return _associations.GetAssociation(id);
        }

        private string GetLocaleIdByAssociation(string association)
        {
            return _associations.GetId(association);
        }

        public string GetActiveLocale()
        {
            return _activeLocaleId;
        }

        public string GetLocalizedTime(long totalSeconds)
        {
            // Anything under a minute is shown as one minute, so the text never reads as zero time
            // left.
            if (totalSeconds < TimeInSeconds.MINUTE)
                totalSeconds = TimeInSeconds.MINUTE;

            var minutes = (totalSeconds / TimeInSeconds.MINUTE) % TimeInSeconds.MINUTE;
            var hours = (totalSeconds % TimeInSeconds.DAY) / TimeInSeconds.HOUR;
            var totalDays = totalSeconds / TimeInSeconds.DAY;

            // Days appear only when there is at least one whole day. Leftover seconds are dropped,
            // so 1 day, 2 hours, 3 minutes and 4 seconds shows the day, 2 hours and 3 minutes.
            return totalDays != 0
                ? $"{totalDays}{DaySuffix} {hours}{HourSuffix} {minutes}{MinuteSuffix}"
                : $"{hours}{HourSuffix} {minutes}{MinuteSuffix}";
        }
    }
}
