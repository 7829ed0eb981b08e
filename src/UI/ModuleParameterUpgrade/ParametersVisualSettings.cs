/*
 * Serialisable set of six colours, exposed through read-only properties. It covers general and
 * specific parameters in their active and inactive states, plus disabled foreground and
 * background. The popup passes one instance to both the parameter upgrade panel and the
 * picked-parameter panel, so both draw with the same palette.
 */
using System;
using UnityEngine;

namespace UI.ModuleParameterUpgrade {
    [Serializable]
    public class ParametersVisualSettings {
        [SerializeField] private Color _generalColor;
        [SerializeField] private Color _generalInactiveColor;
        [SerializeField] private Color _specificColor;
        [SerializeField] private Color _specificInactiveColor;
        [SerializeField] private Color _backgroundDisabledColor;
        [SerializeField] private Color _disabledColor;

        public Color DisabledColor => _disabledColor;
        public Color GeneralColor => _generalColor;
        public Color SpecificColor => _specificColor;
        public Color SpecificInactiveColor => _specificInactiveColor;
        public Color GeneralInactiveColor => _generalInactiveColor;
        public Color BackgroundDisabledColor => _backgroundDisabledColor;
    }
}
