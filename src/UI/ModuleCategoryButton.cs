/*
 * Category button that shows its child panel's title and icon and slides that panel in when
 * pressed.
 */
using Data;
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class ModuleCategoryButton : MonoBehaviour
	{
		public string title
		{
			set
			{
				m_text.text = value;
				gameObject.name = "CategoryButton: " + value;
			}
		}

		public ModuleCategory category
		{
			set
			{
				m_category = value;
				// Reads the panel's mask, so the mask must be set before this setter; the icon
				// comes from the ModuleDatabase singleton instance.
				m_icon.sprite = CustomScriptableObject<ModuleDatabase>.Instance.GetCategorySprite(m_category.moduleMask);
			}
		}

		[SerializeField]
		private Text m_text;

		[SerializeField]
		private Image m_icon;

		private ModuleCategory m_category;

		public void MouseDown()
		{
			m_category.Show();
		}
	}
}
