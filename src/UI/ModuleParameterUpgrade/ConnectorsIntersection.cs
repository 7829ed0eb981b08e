/*
 * Joins several incoming connectors in _to to one outgoing connector, _from, and shows the
 * junction with a colored center image. It listens to every _to connector: the junction is enabled
 * while any of them is enabled, and visible while any is visible. It passes state on to _from
 * under its own source code, so other sources can still drive _from. The center lights up at the
 * start of enabling. When disabling, it dims once _from finishes its fill, or at once if _from
 * needs no change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace UI.ModuleParameterUpgrade
{
    public class ConnectorsIntersection : AbstractConnector
    {
        /// <summary>
        /// Source code this junction uses in _from's lists, kept apart from the codes other callers
        /// pass.
        /// </summary>
        private const int IntersectionSourceCode = -1;
        
        [SerializeField]
        private float _centerColorChangeDuration = 1f;

        [SerializeField]
        private UnityEngine.UI.Image _center;
        [SerializeField]
        private Connector _from;
        [SerializeField]
        private List<Connector> _to;

        private void Awake()
        {
            foreach (var connector in _to)
            {
                connector.ConnectorVisibleChanged += OnConnectorVisibleChanged;
                connector.ConnectorEnableChanged += OnConnectorEnableChanged;
            }
        }
        
        /// <summary>
        /// The settings argument is not read here. The base class has already stored it in
        /// VisualSettings, so the forced re-apply recolors the center.
        /// </summary>
        public override void SetConnectorsVisualSettingsInternal(ConnectorsVisualSettings visualSettings)
        {
            SetEnabledInternal(Enabled, null, true);
        }

        protected override void SetEnabledInternal(bool enable, Action onComplete = null, bool forced = false)
        {
            Enabled = enable;
            if (forced)
            {
                CenterColorChange(true);
            }
            else if (Enabled)
            {
                CenterColorChange(false);
            }
            
            // _from is enabled only if the junction is enabled and every visible _to connector is
            // enabled. Example: two visible connectors with one enabled give false. With no
            // visible _to connectors, All returns true, so the junction's own state passes
            // through.
            var tempEnable = Enabled && _to.Where(x => x.Visible).All(x => x.Enabled);
            if (tempEnable != _from.Enabled)
            {
                _from.SetEnabled(IntersectionSourceCode, tempEnable,
                    () =>
                    {
                        if (!Enabled && !forced)
                        {
                            CenterColorChange(false);
                        }
                        onComplete?.Invoke();
                    },
                    forced);
            }
            else
            {
                if (!Enabled && !forced)
                {
                    CenterColorChange(false);
                }
                onComplete?.Invoke();
            }
        }

        protected override void SetConnectorVisibleInternal(bool visible)
        {
            Visible = visible;
            gameObject.SetActive(Visible);
            
            if (_from.IsRelativeVisible)
            {
                _from.SetConnectorVisible(IntersectionSourceCode, Visible);
            }
        }

        private void CenterColorChange(bool forced)
        {
            _center.DOKill();

            if (forced)
            {
                _center.color = !Enabled ? VisualSettings?.DisabledColor(_center.color) ?? _center.color : VisualSettings?.EnabledColor(_center.color) ?? _center.color;
            }
            else
            {
                var targetColor = !Enabled ? VisualSettings?.DisabledColor(_center.color) ?? _center.color : VisualSettings?.EnabledColor(_center.color) ?? _center.color;
                _center.DOColor(targetColor, _centerColorChangeDuration).Play();
            }
        }
        
        private void OnConnectorVisibleChanged(bool visible)
        {
            Visible = _to.Count(x => x.Visible) > 0;
            
            SetConnectorVisibleInternal(Visible);
        }
        
        /// <summary>
        /// The passed flag is ignored. The state is recomputed from all _to connectors and applied
        /// with animation.
        /// </summary>
        private void OnConnectorEnableChanged(bool enable)
        {
            Enabled = _to.Count(x => x.Enabled) > 0;
            
            SetEnabledInternal(Enabled);
        }
    }
}
