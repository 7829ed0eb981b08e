/*
 * Builds one panel of the module picker's category tree: on Start it gathers the unlocked modules
 * whose category matches the panel's mask, then either splits into three child panels with a
 * category button each, or fills its container with one button per module. Child panels are
 * instantiated beside this one under the same parent, start hidden off to the left, and slide in
 * when their category button calls Show. The mask and IsRoot must be assigned right after
 * instantiation, before Start runs, since Start reads both. Module buttons are kept by module key,
 * so a parameter change from the module service refreshes only the matching button.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utils;
using Data;
using Utils.Localization;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Data.Modules;

namespace UI
{
	public class ModuleCategory : MonoBehaviour
	{
		[SerializeField]
		private Button _backButton;

		[SerializeField]
		private RectTransform _containerRectTransform;

		[SerializeField]
		private ModuleButton _moduleButtonPrefab;

		[SerializeField]
		private ModuleCategoryButton _categoryButtonPrefab;

		[SerializeField]
		private ScrollRect _scrollRect;

		[Inject]
		private readonly IInstantiator _instantiator;

		[Inject]
		private readonly PlayerData _playerData;

		[Inject]
		private readonly ModulePicker _modulePicker;

		[Inject]
		private readonly ModuleService _moduleService;

		[Inject]
		private readonly ModuleDatabase _moduleDatabase;

		[Inject]
		private readonly Localizer _localizer;

		[Inject]
		private readonly FirstTimeFlow _firstTimeFlow;

		private const float CategoryPanelOffsetWhenNotShown = -100f;

		/// <summary>
		/// Module buttons by module key; filled only when this panel shows modules, so panels that
		/// split into subcategories ignore every parameter change.
		/// </summary>
		private readonly Dictionary<string, ModuleButton> _modules = new Dictionary<string, ModuleButton>();

		private ModuleCategories _moduleMask;

		public ModuleCategories moduleMask
		{
			get
			{
				return _moduleMask;
			}
			set
			{
				_moduleMask = value;
				// Renames the GameObject after the mask, so each panel shows up as its category in
				// the hierarchy.
				gameObject.name = _moduleMask.ToString();
			}
		}

		/// <summary>
		/// Set by the creator before Start; a root panel hides its back button, is not hidden at
		/// start, and adds a VerticalLayoutGroup to itself when it shows module buttons.
		/// </summary>
		public bool IsRoot { get; set; }

		private RectTransform Transform { get; set; }

		private void Awake()
		{
			Transform = GetComponent<RectTransform>();
			// Subscribed in Awake and removed in OnDestroy, so a destroyed panel gets no further
			// refresh calls.
			_moduleService.ModuleParameterChanged += OnModuleParameterChanged;
		}

		private void Start()
		{
			List<string> unlockedList = _playerData.GetFakeTechUnlocks();
			// Modules in this mask's category that appear in the unlock list, ordered by required
			// player level; each then gets the player's stored ModuleData, which is null when no
			// entry matches its key.
			List<Module> unlockedModules = (from x in _moduleDatabase.GetModulesOfCategory(_moduleMask)
	                                    where unlockedList.Contains(x.name)
	                                    orderby x.RequiredPlayerLevel
	                                    select x).ToList();
			foreach (Module module in unlockedModules)
			{
				ModuleData moduleData =  _playerData.ModulesData.Modules.FirstOrDefault((ModuleData x) => x.ModuleId == module.ModuleKey);

				module.SetModuleData(moduleData);
			}
			// More than ten modules splits into subcategories; HasFlag(All) holds only when every
			// bit of All is in the mask. For example, 12 unlocked modules at the root give
			// Weapons, Defense and Utility panels, and a Weapons panel holding those 12 splits
			// again into three.
			if (unlockedModules.Count > 10 && _moduleMask.HasFlag(ModuleCategories.All))
			{
				CreateSubcategory(0f, ModuleCategories.Weapons);
				CreateSubcategory(1f, ModuleCategories.Defense);
				CreateSubcategory(2f, ModuleCategories.Utility);
			}
			else if (unlockedModules.Count > 10 && !BitmaskUtil.OnlyOneBitSet((int) _moduleMask))
			{
				// The Weapons, Defense and Utility masks (7, 56 and 448) test the low, middle and high
				// three-bit groups; the first group with any bit set picks which three subcategories
				// are made.
				if (((int) _moduleMask & (int) ModuleCategories.Weapons) > 0)
				{
					CreateSubcategory(0f, ModuleCategories.Ballistic);
					CreateSubcategory(1f, ModuleCategories.Energy);
					CreateSubcategory(2f, ModuleCategories.Missile);
				}
				else if (((int) _moduleMask & (int) ModuleCategories.Defense) > 0)
				{
					CreateSubcategory(0f, ModuleCategories.Armor);
					CreateSubcategory(1f, ModuleCategories.Shield);
					CreateSubcategory(2f, ModuleCategories.System);
				}
				else if (((int) _moduleMask & (int) ModuleCategories.Utility) > 0)
				{
					CreateSubcategory(0f, ModuleCategories.Engine);
					CreateSubcategory(1f, ModuleCategories.Power);
					CreateSubcategory(2f, ModuleCategories.Support);
				}
			}
			else if (unlockedModules.Count > 0)
			{
				float buttonCount = 0f;
				foreach (Module module in unlockedModules)
				{
					ModuleButton moduleButton = _instantiator.Instantiate<ModuleButton>(_moduleButtonPrefab, _containerRectTransform);
					moduleButton.SetModulePrefab(module);
					_modules[module.ModuleKey] = moduleButton;
					buttonCount += 1f;
				}
				float y = _containerRectTransform.sizeDelta.y;
				// Each button is as wide as the container is tall, so the container grows to count
				// times height: 4 buttons at height 80 give 320 by 80.
				_containerRectTransform.sizeDelta = new Vector2(buttonCount * y, y);
				// Keeps the back button after the new module buttons in sibling order.
				_backButton.transform.SetAsLastSibling();
				if (IsRoot)
				{
					gameObject.AddComponent<VerticalLayoutGroup>();
				}
			}
			if (IsRoot)
			{
				_backButton.gameObject.SetActive(false);
			}
			else
			{
				// Non-root panels start parked off-screen to the left until their category button
				// shows them.
				Hide(true);
			}
			FlowData data = _firstTimeFlow.data;
			// The horizontal scroll position comes from the first-time flow data; the vertical one
			// stays centred.
			_scrollRect.normalizedPosition = new Vector2(data.moduleCategoryPosition, 0.5f);
		}

		private void OnDestroy()
		{
			_moduleService.ModuleParameterChanged -= OnModuleParameterChanged;
		}

		private void OnModuleParameterChanged(ModuleService.ModuleParameterChangedArgs args)
		{
			ModuleButton moduleButton;

			// Keys that belong to other panels are ignored.
			if (!_modules.TryGetValue(args.ModuleKey, out moduleButton))
			{
				return;
			}

			moduleButton.RefreshModule();
		}

		/// <summary>
		/// Makes a hidden child panel for mask as a sibling of this one, sized from this panel's
		/// rect, plus a square button inside this panel that opens it; i is the button's slot, 0 to
		/// 2.
		/// </summary>
		private void CreateSubcategory(float i, ModuleCategories mask)
		{
			Rect rect = Transform.rect;
			ModuleCategory moduleCategory = _instantiator.Instantiate<ModuleCategory>(_modulePicker.ModuleCategoryPrefab, Transform.parent);
			// The mask must be set before the button's category setter runs below, since that
			// setter picks the icon from the mask.
			moduleCategory.moduleMask = mask;
			moduleCategory.SetupTransform(rect);
			ModuleCategoryButton moduleCategoryButton = _instantiator.Instantiate<ModuleCategoryButton>(_categoryButtonPrefab, Transform);
			moduleCategoryButton.title = _localizer.Convert(_moduleDatabase.GetCategoryName(mask), new object[0]);
			moduleCategoryButton.category = moduleCategory;
			RectTransform buttonTransform = moduleCategoryButton.GetComponent<RectTransform>();
			buttonTransform.SetDefaultAnchors();
			float backShift = rect.height * 1.5f;
			float narrowScreenShift = (!IsRoot && Screen.width / (float) Screen.height < 0.625f) ? 55f : 0f;
			// With a height of 100, the slots span x -150 to -50, -50 to 50 and 50 to 150, a row
			// of three centred on zero. Non-root panels on screens with a width-to-height ratio
			// below 0.625, such as 1080 by 1920, move a further 55 left.
			float offsetX = i * rect.height - backShift - narrowScreenShift;
			// Each button is a square whose side equals the panel height, centred vertically.
			buttonTransform.offsetMin = new Vector2(offsetX, -rect.height / 2f);
			buttonTransform.offsetMax = buttonTransform.offsetMin + new Vector2(rect.height, rect.height);
			buttonTransform.localScale = new Vector3(1f, 1f, 1f);
		}

		/// <summary>
		/// Called by the creator right after instantiation to anchor the panel from the parent
		/// rect's size and reset its scale.
		/// </summary>
		public void SetupTransform(Rect parentRect)
		{
			Transform.SetDefaultAnchors();
			Transform.SetMirrorOffsets(-parentRect.size / 2f);
			Transform.localScale = new Vector3(1f, 1f, 1f);
		}

		public void Show()
		{
			// Slides the panel back to the anchored origin over 0.25 seconds.
			Transform.DOAnchorPos(new Vector2(0f, 0f), 0.25f).Play<TweenerCore<Vector2, Vector2, VectorOptions>>();
		}

		public void Hide(bool instant = false)
		{
			// Parks the panel its full width plus 100 to the left of the origin: a width of 600
			// ends at x -700. instant skips the tween, which Start uses for new child panels.
			float width = Transform.rect.width;
			if (instant)
			{
				Transform.anchoredPosition = new Vector3(-width + CategoryPanelOffsetWhenNotShown, 0f, 0f);
				return;
			}
			Transform.DOAnchorPos(new Vector2(-width + CategoryPanelOffsetWhenNotShown, 0f), 0.25f).Play<TweenerCore<Vector2, Vector2, VectorOptions>>();
		}
	}
}
