/*
 * Fills a module info panel with the module's icon at native size, localized name, optional
 * description and modification text.
 */
using Utils.Localization;
using ShipBuilding.Modules;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI
{
	public class ModulePanel : MonoBehaviour
	{
		[SerializeField]
		private Image _icon;

		[SerializeField]
		private Text _nameText;

		[SerializeField]
		private Text _descriptionText;

		[SerializeField]
		private Text _modificationText;

		[Inject]
		private Localizer _localizer;

		public void SetModule(Module module)
		{
			_icon.sprite = module.Icon;
			_icon.SetNativeSize();
			_nameText.text = _localizer.Convert(module.ModuleName, new object[0]);
			// The description field is optional; the modification text is set without a check.
			if (_descriptionText != null)
			{
				_descriptionText.text = GetModuleDescription(module);
			}
			_modificationText.text = module.Modification;
		}

		/// <summary>
		/// Joins the addon descriptions, each as its localized id, a space and its value, one per
		/// line with no trailing newline: two entries give "A 5", a newline, then "B 10".
		/// </summary>
		private string GetModuleDescription(Module module)
		{
			string text = "";
			var moduleAddonDescriptions = module.ModDescription;
			for (int i = 0; i < moduleAddonDescriptions.Count; i++)
			{
				var moduleAddonDescription = moduleAddonDescriptions[i];
				text = text + _localizer.Convert(moduleAddonDescription.DescriptionId, new object[0]) + " " + moduleAddonDescription.Value;
				if (i < moduleAddonDescriptions.Count - 1)
				{
					text += System.Environment.NewLine;
				}
			}
			return text;
		}
	}
}
