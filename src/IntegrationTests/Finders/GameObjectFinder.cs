/*
 * Locates GameObjects in one of two ways. With a hierarchy path mask it tries GameObject.Find
 * first and falls back to FindByMask, which turns '*' runs into regex wildcards and matches them
 * against each object's path. With no mask it scans all loaded objects against the conditions. A
 * lookup that fails becomes an NUnit assertion, unless the finder was built with assert set to
 * false. FindGameObject and FindComponent are separate static lookups by exact or partial name.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Extensions;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using Object = UnityEngine.Object;


namespace IntegrationTests.Finders
{
    public class GameObjectFinder : AbstractFinder<GameObject>
    {
        private readonly bool _assert;
        /// <summary>
        /// Left empty when the finder is built from conditions; Find tests this to choose between
        /// the condition scan and the mask lookup.
        /// </summary>
        public string Mask { get; } = string.Empty;


        public GameObjectFinder(bool assert = true, params Condition<GameObject>[] conditions) : base(conditions)
        {
            _assert = assert;
        }

        /// <summary>
        /// The mask must be non-empty, because an empty Mask would switch Find to the condition
        /// scan, with no conditions at all.
        /// </summary>
        public GameObjectFinder([NotNull] string mask, bool assert = true) : base()
        {
            Assert.NotNull(mask, LocalAssertMessage("mask is null"));
            Assert.IsNotEmpty(mask, LocalAssertMessage("mask is empty"));

            Mask = mask;
            _assert = assert;
        }

        public override GameObject Find(bool includeInactive = false)
        {
            GameObject result;

            if (Mask.IsNullOrEmpty())
            {
                // Resources.FindObjectsOfTypeAll also returns inactive objects, so activity is
                // filtered here; with no conditions any active object may be returned.
                result = Resources
                    .FindObjectsOfTypeAll<GameObject>()
                    .Where(CheckConditions)
                    .Where(x => includeInactive || x.activeInHierarchy)
                    .FirstOrDefault();
                
                if (_assert)
                {
                    Assert.IsTrue(result != null, LocalAssertMessage($"GameObject not found"));
                }
            }
            else
            {
                // GameObject.Find returns only active objects; the wildcard search is used only
                // when the plain lookup failed and the mask holds "*" or inactive objects are allowed.
                result = GameObject.Find(Mask);

                if (result == null && (Mask.Contains("*") || includeInactive))
                {
                    result = FindByMask(Mask, includeInactive);
                }

                if (_assert)
                {
                    Assert.IsTrue(result != null, LocalAssertMessage($"GameObject '{Mask}' not found"));
                }
            }

            return result;
        }

        static public GameObject FindByMask(string mask, bool includeInactive = false)
        {
            var pattern = mask.Replace(".", @"\.");
            pattern = Regex.Replace(pattern, "[*]+", ".*");
            var regex = new Regex(pattern, RegexOptions.IgnoreCase);

            return Resources
                .FindObjectsOfTypeAll<GameObject>()
                .FirstOrDefault(input => (includeInactive || input.activeInHierarchy) && regex.IsMatch(input.GetPath()));
        }

        static public GameObject FindGameObject(string name, bool containsInName = false, bool includeInactive = false)
        {
            return Resources
                .FindObjectsOfTypeAll<GameObject>()
                .FirstOrDefault(gameObj => IsGameObjectMeetRequirements(gameObj, name, containsInName, includeInactive));
        }

        static public T FindComponent<T>(string name, bool containsInName = false, bool includeInactive = false) where T : Component
        {
            return Resources
                .FindObjectsOfTypeAll<T>()
                .FirstOrDefault(component => IsGameObjectMeetRequirements(component.gameObject, name, containsInName, includeInactive));
        }

        static private bool IsGameObjectMeetRequirements(GameObject gameObj, string name, bool containsInName, bool includeInactive)
        {
            // The partial branch is a case-sensitive substring test; the exact branch needs the
            // whole name to be equal.
            var isSubjectName = containsInName ? gameObj.name.Contains(name) : name == gameObj.name;

            return (includeInactive || gameObj.activeInHierarchy) && isSubjectName;
        }
    }
}
