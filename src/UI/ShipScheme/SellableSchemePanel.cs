/*
 * List row for a ship scheme the player owns, showing its icon, "class - name" title, special
 * description and count. Its sell button opens a confirmation popup for that scheme.
 */
using UI.Icons;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

namespace UI.ShipScheme
{
    public class SellableSchemePanel : MonoBehaviour
    {
        [SerializeField]
        private ShipSchemeIcon _schemeIcon;
        [SerializeField]
        private Text _nameText;
        [SerializeField]
        private Text _descriptionText;
        [SerializeField]
        private Text _amountText;
        [SerializeField]
        private Button _sellButton;

        [Inject]
        private readonly Data.BlueprintDatabase _blueprintDatabase;
        [Inject]
        private readonly Localizer _localizer;
        [Inject]
        private readonly PopupManager _popupManager;

        private SchemeData _data;
        
        private void Awake()
        {
            // The listener is added once in Awake, and each click uses whatever data the latest
            // Setup stored.
            _sellButton.onClick.AddListener(OnSellAllClick);
        }

        public void Setup(SchemeData data)
        {
            _data = data;
            // Looks up the blueprint by the scheme's Id for its icon and localized texts.
            var blueprint = _blueprintDatabase.GetBlueprint(data.Id);
            _schemeIcon.SetSprite(blueprint.Icon);
            var name = blueprint.GetLocalizedBaseName();
            var className = blueprint.GetLocalizedClassName(true);
            _nameText.text = className + " - " + name;
            _descriptionText.text = blueprint.GetLocalizedSpecialDescription();
            // Shown as "x" followed by the count, for example "x3".
            _amountText.text = "x" + data.Count;
        }

        private void OnSellAllClick()
        {
            // Sends the data stored by the last Setup call, so Setup must run before the button is
            // used.
            _popupManager.ShowConfirmSellSchemePopup(_data);
        }
    }
}
