/*
 * Holds every blueprint asset, the class icons and the ship prefabs, and turns blueprint data into
 * localized, colored display text. InitializeInternal builds the name-keyed lookup and the
 * per-class localization ids and hands this database to each blueprint, so the blueprints'
 * localized getters and LocalizedClassName work only after it has run. The localizer and settings
 * come from Zenject injection. GetParentDiff compares a blueprint's grid with its parent's and
 * caches the resulting mask by blueprint name.
 */
using System.Collections.Generic;
using System.Linq;
using Extensions;
using UnityEngine;
using Utils;
using Utils.Localization;
using Zenject;

namespace Data
{
    [CreateAssetMenu(fileName = "BlueprintDatabase", menuName = "Scriptable Objects/BlueprintDatabase")]
    public class BlueprintDatabase : CustomScriptableObject<BlueprintDatabase>
    {
        [SerializeField] private Sprite _fighterIcon;
        [SerializeField] private Sprite _corvetteIcon;
        [SerializeField] private Sprite _frigateIcon;
        [SerializeField] private Sprite _cruiserIcon;
        [SerializeField] private Sprite _battleshipIcon;
        [SerializeField] private Sprite _carrierIcon;
        [SerializeField] private Sprite _superCarrierIcon;
        [SerializeField] private Ship _buildShipPrefab;
        [SerializeField] private Ship _battleShipPrefab;
        [SerializeField] private Ship _demoShipPrefab;
        [SerializeField] private ShipBuilding.SupportCanvas _supportCanvasPrefab;

        [SerializeField] private List<Blueprint> _blueprints = new List<Blueprint>();
        /// <summary>
        /// {0} receives the upper-cased enum name, so ShipClass.Fighter yields %CLASS_FIGHTER%.
        /// </summary>
        [SerializeField] private string categoryIdFormat = "%CLASS_{0}%";

        /// <summary>
        /// Filled lazily by GetParentDiff and never cleared here, so grid edits made after the
        /// first call are not reflected.
        /// </summary>
        private readonly Dictionary<string, bool[,]> _blueprintDiffs = new Dictionary<string, bool[,]>();
        private Dictionary<string, Blueprint> _blueprintPrefabs = new Dictionary<string, Blueprint>();
        private Dictionary<ShipClass, string> _classLocalizationId;
        [Inject] private readonly Localizer _localizer;
        [Inject] private readonly Settings _settings;

        protected override void InitializeInternal()
        {
            // Keys are asset names; two blueprints sharing a name make ToDictionary throw.
            _blueprintPrefabs = _blueprints.ToDictionary(x => x.name, y => y);
            // One id per ShipClass value, None and Hidden included, so every class can be looked
            // up.
            _classLocalizationId = ((ShipClass[])System.Enum.GetValues(typeof(ShipClass)))
                .ToDictionary(
                    x => x,
                    y => string.Format(categoryIdFormat, y.ToString().ToUpper()));

            foreach (var bp in _blueprints)
            {
                bp.SetDatabase(this);
            }
        }

        public Blueprint GetBlueprint(string id)
        {
            // Unknown ids log an error and return null, so callers must handle a null blueprint.
            if (_blueprintPrefabs.ContainsKey(id))
                return _blueprintPrefabs[id];

            Debug.LogError("No such blueprint in database! " + id);
            return null;
        }

        public Ship BuildShipPrefab => _buildShipPrefab;
        public Ship BattleShipPrefab => _battleShipPrefab;
        public Ship DemoShipPrefab => _demoShipPrefab;
        public ShipBuilding.SupportCanvas SupportCanvasPrefab => _supportCanvasPrefab;

        public List<Blueprint> UnsortedBlueprints => _blueprints;

        public List<Blueprint> VisibleForPurchaseBlueprints
        {
            // Builds a new list on every read: shop-visible, not Hidden, requiredLevel zero or
            // more, ascending by requiredLevel with ties kept in asset order.
            get { return _blueprints.Where(x => x.Visibility == ShipVisibility.Shop && x.Class != ShipClass.Hidden && x.requiredLevel >= 0).OrderBy(x => x.requiredLevel).ToList(); }
        }

        private ShipVisualSettings VisualSettings => _settings.VisualSettings.Ship;

        public Blueprint GetMainBlueprint(ShipBuildData data)
        {
            return GetBlueprint(data.Main.Blueprint);
        }

        internal string LocalizedBaseName(Blueprint blueprint)
        {
            return _localizer.ConvertDefault(blueprint.bpName).GetColoredString(VisualSettings.NameColor);
        }

        internal string LocalizedFullName(Blueprint blueprint, string delimiter = " ")
        {
            var fullName = _localizer.ConvertDefault(blueprint.bpName);
            fullName = fullName.GetColoredString(VisualSettings.NameColor);
            var specialDescription = LocalizedSpecialDescription(blueprint);
            // The special description follows the delimiter only when it is non-empty.
            if (!specialDescription.IsNullOrEmpty())
                fullName += delimiter + specialDescription;

            return fullName;
        }

        internal string LocalizedClassName(ShipClass shipClass, bool colorize = false)
        {
            // Uses the map built by InitializeInternal; before that the map is null and this
            // throws.
            var className = _localizer.Convert(_classLocalizationId[shipClass]);
            if (colorize)
                className = className.GetColoredString(VisualSettings.ClassColor);

            return className;
        }

        internal string LocalizedSpecialDescription(Blueprint blueprint)
        {
            return _localizer.Convert(blueprint.SpecialDescription).GetColoredString(VisualSettings.SpecialColor);
        }

        internal Sprite ClassIcon(ShipClass shipClass)
        {
            switch (shipClass)
            {
                case ShipClass.Fighter:
                    return _fighterIcon;
                case ShipClass.Corvette:
                    return _corvetteIcon;
                case ShipClass.Cruiser:
                    return _cruiserIcon;
                case ShipClass.Frigate:
                    return _frigateIcon;
                case ShipClass.Battleship:
                    return _battleshipIcon;
                case ShipClass.Carrier:
                    return _carrierIcon;
                case ShipClass.Supercarrier:
                    return _superCarrierIcon;
                // Any class without an icon field here, such as None or Hidden, gets null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Marks each occupied cell that has no equal cell in the parent grid shifted by
        /// ParentOffset; blank cells stay false. Example: with offset (2, 0), child cell (3, 1) is
        /// compared with parent cell (1, 1), and child cells with x below 2 fall outside the parent
        /// and are marked.
        /// </summary>
        internal bool[,] GetParentDiff(Blueprint blueprint)
        {
            var id = blueprint.name;

            if (_blueprintDiffs.TryGetValue(id, out var diff))
            {
                return diff;
            }

            diff = new bool[blueprint.width, blueprint.height];

            if (blueprint.Parent == null)
            {
                // Without a parent the all-false mask is cached and returned, so nothing counts as
                // changed.
                return _blueprintDiffs[id] = diff;
            }

            var offset = blueprint.ParentOffset;

            var w = blueprint.width;
            var h = blueprint.height;

            var pw = blueprint.Parent.width;
            var ph = blueprint.Parent.height;

            var parentGrid = blueprint.Parent.grid.ConvertTo2D(pw, ph);
            var grid = blueprint.grid.ConvertTo2D(w, h);

            for (var y = 0; y < h; y++)
            {
                var py = y - offset.y;
                var isOutOfBoundsY = py < 0 || py >= ph;

                for (var x = 0; x < w; x++)
                {
                    var cell = grid[x, y];
                    if (cell == ModuleTypes.Blank) continue;

                    var px = x - offset.x;

                    // A cell is new when its mapped position lies outside the parent or its module
                    // type differs.
                    if (isOutOfBoundsY || px < 0 || px >= pw || cell != parentGrid[px, py])
                        diff[x, y] = true;
                }
            }

            return _blueprintDiffs[id] = diff;
        }
    }
}
