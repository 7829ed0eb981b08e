/*
 * A table that links a locale id to an association name and to the language's name written in that
 * language. The private array is marked for both Unity and Newtonsoft.Json serialization. Every
 * lookup scans the whole array and returns the last match, or an empty string when nothing
 * matches.
 */
using System;
using System.Linq;

using Newtonsoft.Json;

using UnityEngine;

using Zenject;

namespace Utils.Localization
{
    public class LocaleIdAssociation
    {
        [SerializeField]
        [JsonProperty]
        private IdAssociationData[] values;

        /// <summary>
        /// For deserializers; values stays null until filled, so a lookup before that throws.
        /// </summary>
        public LocaleIdAssociation()
        {
        }

        /// <summary>
        /// The arrays are read in parallel by index, so associations and localizedLanguages must be
        /// at least as long as ids.
        /// </summary>
        public LocaleIdAssociation(string[] ids, string[] associations, string[] localizedLanguages)
        {
            values = new IdAssociationData[ids.Length];
            for (var i = 0;i<ids.Length;i++)
            {
                values[i] = new IdAssociationData
                {
                    id = ids[i],
                    association = associations[i],
                    localizedLanguage = localizedLanguages[i]
                };
            }
        }
        
        /// <summary>
        /// Matches when the input contains the stored association, ignoring case. Example: "English
        /// (United States)" contains "english", so "en" is returned. With several matches the last
        /// entry wins, and a null input throws.
        /// </summary>
        public string GetId(string association)
        {
            var data = Array.FindLast(
                this.values,
                v => association.ToLower().Contains(v.association.ToLower())
            );
            return data != null ? data.id : string.Empty;
        }

        public string GetAssociation(string id)
        {
            var data = Array.FindLast(this.values, v => v.id == id);
            return data != null ? data.association : string.Empty;
        }
        
        public string GetLocalizedLanguage(string id)
        {
            var data = Array.FindLast(this.values, v => v.id == id);
            return data != null ? data.localizedLanguage : string.Empty;
        }

        public static LocaleIdAssociation GenerateSample()
        {
            string[] ids = {"en", "ru"};
            string[] associations = {"English", "Russian"};
            string[] localizedLanguages = {"English", "Русский"};

            return new LocaleIdAssociation(ids, associations, localizedLanguages);
        }

        [Serializable]
        public class IdAssociationData
        {
            public string id;
            public string association;
            public string localizedLanguage;
        }
        
        /// <summary>
        /// Returns a new array, so callers cannot replace entries, though the entry objects
        /// themselves are shared.
        /// </summary>
        public IdAssociationData[] Values => this.values.ToArray();
    }
}
