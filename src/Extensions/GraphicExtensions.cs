/*
 * Changes only a UI graphic's alpha; the color struct is copied, edited and assigned back.
 */
using System.Runtime.CompilerServices;
using UnityEngine.UI;

namespace Extensions
{
    public static class GraphicExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetAlpha(this Graphic graphic, float value)
        {
            var color = graphic.color;
            color.a = value;
            graphic.color = color;
        }
    }
}
