/*
 * Unity panel that shows one module parameter as an icon, a localized title and a value string
 * built by ModuleParameterDataFormatter. A caller passes the data, the settings and a configured
 * formatter in a single call, with optional colors for the three elements.
 */
using System;
using Data.Modules;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Utils.Localization;
using Zenject;

namespace UI.ModuleInfo
{
    public class ModuleParameterPanel : MonoBehaviour
    {
        [SerializeField]
        private Image _icon;
        [SerializeField]
        private Text _title;
        [SerializeField]
        private Text _value;

        [Inject]
        private readonly Localizer _localizer;
        [Inject]
        private readonly ImageFactory _imageFactory;

        private ModuleParameterVisualData _moduleParameterVisualData;
        
        /// <summary>
        /// The icon and title come from the settings and the value text from the formatter, so the
        /// formatter's properties must be set before this call; panel colors are changed only when
        /// panelFormat is given.
        /// </summary>
        public void SetModuleParameterData(ShipBuilding.Modules.Module module, ModuleParameterVisualData parameterVisualData, ModuleParameterVisualSettings parameterVisualSettings,
            ModuleParameterDataFormatter moduleParameterDataFormatter, ModuleParameterPanelFormat panelFormat = null)
        {
            _moduleParameterVisualData = parameterVisualData;
            _icon.sprite = _imageFactory.GetParameterIcon(parameterVisualSettings.IconId);
            _title.text = _localizer.Convert(parameterVisualSettings.TitleKey);
            _value.text = moduleParameterDataFormatter.ApplyFormat(module, _moduleParameterVisualData, parameterVisualSettings);
            if (panelFormat != null)
            {
                ApplyPanelFormat(panelFormat);
            }
        }

        public void SetValueFontSize(int size)
        {
            _value.fontSize = size;
        }

        private void ApplyPanelFormat(ModuleParameterPanelFormat format)
        {
            _icon.color = format.IconColor;
            _title.color = format.TitleColor;
            _value.color = format.ValueColor;
        }
    }
}
