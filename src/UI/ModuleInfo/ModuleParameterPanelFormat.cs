/*
 * Holds the colors ModuleParameterPanel applies to its title, icon and value.
 */
using UnityEngine;

namespace UI.ModuleInfo
{
    public class ModuleParameterPanelFormat
    {
        public Color TitleColor { get; set; }
        public Color IconColor { get; set; }
        public Color ValueColor { get; set; }
    }
}
