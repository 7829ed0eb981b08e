/*
 * Hosts the module picker. On enable and on every tech-unlock change, it clears its content and
 * builds a fresh root category panel covering all categories. It also tracks whether the pointer
 * is over it. Child panels are created under the same content, so each clear removes the whole
 * tree.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using Zenject;

namespace UI
{
	public class ModulePicker : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public bool IsOver { get; private set; }

		public ModuleCategory ModuleCategoryPrefab => _moduleCategoryPrefab;

		[FormerlySerializedAs("m_moduleCategoryPrefab")]
		[SerializeField]
		private ModuleCategory _moduleCategoryPrefab;

		[SerializeField]
		private RectTransform _content;

		[Inject]
		private DiContainer _instantiator;

		private void OnEnable()
		{
			Setup();
			EventManager.Attach<TechsUnlocksChangedEvent>(OnTechsLoaded);
		}

		private void OnDisable()
		{
			EventManager.Detach<TechsUnlocksChangedEvent>(OnTechsLoaded);
		}

		private void OnTechsLoaded(TechsUnlocksChangedEvent e)
		{
			Setup();
		}

		public void Setup()
		{
			Clear();
			// Mask and IsRoot are set right after instantiation, before the panel's Start reads
			// them.
			ModuleCategory moduleCategory = _instantiator.InstantiatePrefabForComponent<ModuleCategory>(_moduleCategoryPrefab, _content);
			moduleCategory.moduleMask = ModuleCategories.All;
			moduleCategory.IsRoot = true;
			moduleCategory.SetupTransform(_content.rect);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			IsOver = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			IsOver = false;
		}

		private void Clear()
		{
			_content.ClearChildren();
		}
	}
}
