/*
 * Attribute that holds a default Color. It is built as white by default, or from a hex string,
 * 0–255 integers or 0–1 floats.
 */
using System;
using UnityEngine;

namespace Attributes
{
    public class ColorStringAttribute : PropertyAttribute
    {
        public readonly Color DefaultColor;

        public ColorStringAttribute()
        {
            DefaultColor = Color.white;
        }

        public ColorStringAttribute(string hexColor)
        {
            // A '#' is prepended, so hexColor comes without it, e.g. "FF0000". Text that cannot be
            // parsed throws from the constructor.
            if (ColorUtility.TryParseHtmlString($"#{hexColor}", out var htmlColor))
            {
                DefaultColor = htmlColor;
                return;
            }

            throw new ArgumentException($"Can't parse color string '{hexColor}'");
        }

        /// <summary>
        /// Each integer is divided by 255 and then clamped by the float constructor, so 255 gives 1
        /// and 300 also gives 1.
        /// </summary>
        public ColorStringAttribute(int r, int g, int b, int a = 255): this(r/255f, g/255f, b/255f, a/255f)
        {
        }
        
        public ColorStringAttribute(float r, float g, float b, float a = 1f)
        {
            r = Mathf.Clamp01(r);
            g = Mathf.Clamp01(g);
            b = Mathf.Clamp01(b);
            a = Mathf.Clamp01(a);
            
            DefaultColor = new Color(r, g, b, a);
        }
    }
}
