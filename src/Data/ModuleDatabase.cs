/*
 * Asset holding a serialized list of module prefabs plus per-category icons and names, and
 * answering lookups by prefab asset name. Initialize builds two maps: asset name to prefab, and
 * category to its settings. Until then, the name-based lookups fail. ConfigLoader overwrites
 * prefab fields through GetModulePrefab, so later queries here see config values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ShipBuilding.Modules;
using UnityEngine;

namespace Data
{
	[CreateAssetMenu(fileName = "ModuleDatabase", menuName = "Scriptable Objects/" + nameof(ModuleDatabase))]
	public class ModuleDatabase : CustomScriptableObject<ModuleDatabase>
	{
		[SerializeField]
		private List<Module> m_values = new List<Module>();

		/// <summary>
		/// Twelve category entries whose icons are set in the Inspector and whose names are
		/// localization ids.
		/// </summary>
		[SerializeField] private CategorySettings _weapons = new CategorySettings(ModuleCategories.Weapons, "%CATEGORY_WEAPONS%");
		[SerializeField] private CategorySettings _defense = new CategorySettings(ModuleCategories.Defense, "%CATEGORY_DEFENSE%");
		[SerializeField] private CategorySettings _system = new CategorySettings(ModuleCategories.System, "%CATEGORY_SYSTEM%");
		[SerializeField] private CategorySettings _ballistic = new CategorySettings(ModuleCategories.Ballistic, "%CATEGORY_BALLISTIC%");
		[SerializeField] private CategorySettings _energy = new CategorySettings(ModuleCategories.Energy, "%CATEGORY_ENERGY%");
		[SerializeField] private CategorySettings _missile = new CategorySettings(ModuleCategories.Missile, "%CATEGORY_MISSILE%");
		[SerializeField] private CategorySettings _armor = new CategorySettings(ModuleCategories.Armor, "%CATEGORY_ARMOR%");
		[SerializeField] private CategorySettings _shield = new CategorySettings(ModuleCategories.Shield, "%CATEGORY_SHIELD%");
		[SerializeField] private CategorySettings _engine = new CategorySettings(ModuleCategories.Engine, "%CATEGORY_ENGINE%");
		[SerializeField] private CategorySettings _power = new CategorySettings(ModuleCategories.Power, "%CATEGORY_POWER%");
		[SerializeField] private CategorySettings _utility = new CategorySettings(ModuleCategories.Utility, "%CATEGORY_UTILITY%");
		[SerializeField] private CategorySettings _support = new CategorySettings(ModuleCategories.Support, "%CATEGORY_SUPPORT%");

		private Dictionary<ModuleCategories, CategorySettings> _categories = new Dictionary<ModuleCategories, CategorySettings>();
        
		[SerializeField] private ModuleCanvas _canvasPrefab;
		public ModuleCanvas CanvasPrefab => _canvasPrefab;

		private Dictionary<string, Module> _modulePrefabs;

		protected override void InitializeInternal()
		{
			// Keys are Unity object names, not ModuleName. Two prefabs with the same asset name
			// make ToDictionary throw, and initialization then stops before the category map is
			// built.
			_modulePrefabs = m_values.ToDictionary(x => x.name, y => y);
			_categories = new[] { _weapons, _defense, _system, _ballistic, _energy, _missile, _armor, _shield, _engine, _power, _utility, _support }
				.ToDictionary(x => x.CategoryType, y => y);
		}

		public bool IsGun([NotNull] string moduleName)
		{
			// Indexer lookups here and in IsEngine and IsPowerGenerator throw KeyNotFoundException
			// for unknown names, unlike GetModulePrefab. A ScrapLauncher counts as not a gun even
			// though it is a Gun.
			if (_modulePrefabs[moduleName] is Gun gun)
				return !(gun is ScrapLauncher);
			return false;
		}

		public bool IsEngine([NotNull] string moduleName)
		{
			var module = _modulePrefabs[moduleName];
			return module is Engine || module is WarpEngine || module is AfterBurner;
		}

		public bool IsPowerGenerator([NotNull] string moduleName)
		{
			return _modulePrefabs[moduleName].PowerGeneration > 0;
		}

		public Module GetModulePrefab(string id)
		{
			if (_modulePrefabs.TryGetValue(id, out var module))
				return module;
			DebugWrapper.LogWarning("No such module in database! ID: " + id);
			return null;
		}

		public (ModuleCategories, IntVector2) GetModuleCategoryAndSize(string id)
		{
			if (_modulePrefabs.TryGetValue(id, out var module))
				return (module.Category, module.Size);
			// Unknown ids yield None with a 0 by 0 size and log no warning.
			return (ModuleCategories.None, new IntVector2(0, 0));
		}

		public List<Module> Values => m_values;

		public List<string> Keys => _modulePrefabs.Keys.ToList();

		public bool HasNewTechAvailable()
		{
			var techs = Singleton<PlayerData>.Instance.GetTechUnlocks();
			var playerLevel = Singleton<PlayerData>.Instance.PlayerLevel;
			// Example: at player level 5, a module requiring level 3 that is AlwaysVisible and
			// missing from the tech unlocks (matched by asset name) makes this true.
			return m_values.Any(t => t.RequiredPlayerLevel <= playerLevel &&
				                          t.Visible == LevelTieredVisibility.AlwaysVisible &&
				                          !techs.Contains(t.name));
		}
        
		public List<Module> GetModulesOfCategory(ModuleCategories category)
		{
			var modules = new List<Module>();
			foreach (var module in m_values)
				if ((module.Category & category) > 0)
					modules.Add(module);
			return modules;
		}

		[Serializable]
		private struct CategorySettings
		{
			[HideInInspector] public ModuleCategories CategoryType;
			public Sprite Icon;
			public string CategoryName;

			public CategorySettings(ModuleCategories type, string localizationId)
			{
				CategoryType = type;
				Icon = null;
				CategoryName = localizationId;
			}
		}
		
		/// <summary>
		/// Both lookups throw for a category outside the twelve entries, such as the None returned
		/// for unknown ids, or before InitializeInternal fills the map.
		/// </summary>
		internal Sprite GetCategorySprite(ModuleCategories category) => _categories[category].Icon;
		internal string GetCategoryName(ModuleCategories category) => _categories[category].CategoryName;
	}
}
