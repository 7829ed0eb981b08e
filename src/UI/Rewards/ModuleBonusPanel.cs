/*
 * Shows one reward module as a tile: icon, localized name, description lines per modification, and
 * an optional modification label, all taken from the module prefab looked up by id. A click opens
 * the module info popup for the stored id, so SetModule must run before the tile can be clicked.
 */
using Data;
using ModestTree;
using ShipBuilding.Modules;
using UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.Rewards
{
    public class ModuleBonusPanel : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private Image _icon = null;
        [SerializeField]
        private Text _nameText = null;
        [SerializeField]
        private Text _descriptionText = null;
        [SerializeField]
        private Text _modificationText = null;
        [Inject]
        private readonly Localizer _localizer = null;
        [Inject]
        private readonly PopupManager _popupManager = null;
        private string _moduleId = null;


        public void SetModule(string moduleId)
        {
            _moduleId = moduleId;
            Module module = ModuleDatabase.Instance.GetModulePrefab(moduleId);
            _icon.sprite = module.Icon;

            // The text fields are optional. Unity treats an unassigned field as null and as false,
            // so missing texts are skipped.
            if (_nameText != null)
            {
                _nameText.text = _localizer.Convert(module.ModuleName);
            }

            if (_descriptionText)
            {
                _descriptionText.text = GetModuleDescription(module);
            }

            if (_modificationText)
            {
                // The label is shown only when the modification string is non-null and non-empty;
                // otherwise its object is hidden.
                if (module.Modification != null && !module.Modification.IsEmpty())
                {
                    _modificationText.text = module.Modification;
                    _modificationText.gameObject.SetActive(true);
                }
                else
                {
                    _modificationText.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Builds "localized text + space + value" for each entry and joins the entries with
        /// newlines, without a trailing newline. Example: two entries give "A 5⏎B 10"; an empty
        /// list gives "".
        /// </summary>
        private string GetModuleDescription(Module module)
        {
            string description = "";
            var descriptions = module.ModDescription;
            for (var i = 0; i < descriptions.Count; i++)
            {
                var modDescription = descriptions[i];
                description += _localizer.Convert(modDescription.DescriptionId) + " " + modDescription.Value;

                if (i < descriptions.Count - 1)
                {
                    description += System.Environment.NewLine;
                }
            }

            return description;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _popupManager.ShowSimpleModuleInfo(ModuleDatabase.Instance.GetModulePrefab(_moduleId));
        }
    }
}
