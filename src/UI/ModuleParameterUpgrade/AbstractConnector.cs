/*
 * Tracks which callers, each identified by an int source code, want a connector enabled or shown,
 * and hands the combined state to a subclass that draws it. The connector counts as enabled while
 * any code remains in its list, and visibility works the same way when relative visibility is on.
 * Subclasses implement the Internal methods. The two public delegates report changes so that other
 * connectors can react.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI.ModuleParameterUpgrade
{
    public abstract class AbstractConnector : MonoBehaviour
    {
        public bool Enabled { get; protected set; }
        public bool Visible { get; protected set; }

        /// <summary>
        /// When set in the inspector, visibility is the union of all source codes. When clear, the
        /// last call to SetConnectorVisible decides it.
        /// </summary>
        public bool IsRelativeVisible => _relativeVisible;

        [SerializeField]
        private bool _relativeVisible;

        private readonly List<int> _enabledSourceCodes = new List<int>();
        private readonly List<int> _visibleSourceCodes = new List<int>();
        
        protected ConnectorsVisualSettings VisualSettings;

        public Action<bool> ConnectorVisibleChanged = delegate { };
        public Action<bool> ConnectorEnableChanged = delegate { };

        /// <summary>
        /// Clears every source code, hides the connector and applies the disabled state with forced
        /// set, so no animation plays.
        /// </summary>
        public void Reset()
        {
            _enabledSourceCodes.Clear();
            _visibleSourceCodes.Clear();
            
            SetConnectorVisibleInternal(false);
            SetEnabledInternal(false, null, true);
        }
        
        public void SetEnabled(int sourceCode, bool enable, Action onComplete = null, bool forced = false)
        {
            if (enable)
            {
                _enabledSourceCodes.AddUnique(sourceCode);
            }
            else
            {
                _enabledSourceCodes.Remove(sourceCode);
            }

            // Example: with codes 3 and 5 enabled, disabling 3 leaves one code and the connector
            // stays enabled; disabling 5 then empties the list and it turns off.
            var tempEnable = _enabledSourceCodes.Count > 0;
            
            // ConnectorEnableChanged fires from the completion callback, so listeners learn of the
            // change only after the subclass finishes applying it.
            SetEnabledInternal(tempEnable,
                () =>
                {
                    onComplete?.Invoke();
                    ConnectorEnableChanged(tempEnable);
                },
                forced);
        }

        public void SetConnectorVisible(int sourceCode, bool visible)
        {
            if (_relativeVisible)
            {
                if (visible)
                {
                    _visibleSourceCodes.AddUnique(sourceCode);
                }
                else
                {
                    _visibleSourceCodes.Remove(sourceCode);
                }
            }

            var tempVisible = _relativeVisible ? _visibleSourceCodes.Count > 0 : visible;
            SetConnectorVisibleInternal(tempVisible);
            
            ConnectorVisibleChanged(tempVisible);
        }

        /// <summary>
        /// Stores the settings before the subclass and the forced re-apply of Enabled read them, so
        /// the colors switch at once to the new palette.
        /// </summary>
        public void SetConnectorsVisualSettings(ConnectorsVisualSettings visualSettings)
        {
            VisualSettings = visualSettings;
            
            SetConnectorsVisualSettingsInternal(visualSettings);
            
            SetEnabledInternal(Enabled, null, true);
        }

        protected abstract void SetEnabledInternal(bool enable, Action onComplete = null, bool forced = false);
        protected abstract void SetConnectorVisibleInternal(bool enable);
        public abstract void SetConnectorsVisualSettingsInternal(ConnectorsVisualSettings visualSettings);
        
        [Serializable]
        public class ConnectorsVisualSettings
        {
            [SerializeField]
            private bool _saveAlpha = true;
            [SerializeField]
            private Color _enabledColor;
            [SerializeField]
            private Color _disabledColor;

            public Color EnabledColor(Color originColor)
            {
                return GetColor(originColor, _enabledColor, _saveAlpha);
            }
            
            public Color DisabledColor(Color originColor)
            {
                return GetColor(originColor, _disabledColor, _saveAlpha);
            }
            
            /// <summary>
            /// Takes RGB from the new color, and takes alpha from the origin when saveAlpha is set.
            /// Example: an origin alpha of 0.4 with a new color of (1,0,0,1) gives (1,0,0,0.4).
            /// </summary>
            private static Color GetColor(Color originColor, Color newColor, bool saveAlpha)
            {
                return new Color(newColor.r, newColor.g, newColor.b, saveAlpha ? originColor.a : newColor.a);
            }
        }
    }
}
