/*
 * Shows a module's modification name. When the module has no modification, it shows the level as
 * "lv.N" if ModuleService allows upgrades to be shown. The label hides itself whenever the
 * resulting text is empty.
 */
using ShipBuilding;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Module=ShipBuilding.Modules.Module;

namespace UI.Labels
{
    public class ModuleModificationLabel : MonoBehaviour
    {
        [SerializeField] private Text _modificationName;
        [SerializeField] private Color _moduleLevelColor = new Color(1, 239 / 255f, 0);
        
        [Inject] private ModuleService _moduleService;

        private Module _module;

        public void SetModule(Module module)
        {
            _module = module;

            // A null module is stored but no refresh runs, so the label keeps its last text;
            // Refresh expects a non-null module to have been set.
            if (_module == null) return;

            Refresh();
        }

        public void Refresh()
        {
            if (string.IsNullOrEmpty(_module.Modification))
            {
                _modificationName.text = _moduleService.CanShowModuleUpgrades ? $"lv.{_module.Level}" : "";
                _modificationName.color = _moduleLevelColor;
            }
            else
            {
                _modificationName.text = _module.Modification;
            }

            // Example: no modification and upgrades not shown gives empty text, so the GameObject
            // is deactivated.
            gameObject.SetActive(!string.IsNullOrEmpty(_modificationName.text));
        }
    }
}
