/*
 * Packs and unpacks colors as 32-bit ints, with red in the top byte and alpha in the lowest, so
 * bytes FF 00 00 FF are opaque red. Packing truncates each channel, so 0.5 becomes 127.
 */
using UnityEngine;

namespace Utils {
  public static class ColorUtil {
    public static Color ColorFromRgba(int value) {
      float r = ((value >> 24) & 0xFF) / 255f;
      float g = ((value >> 16) & 0xFF) / 255f;
      float b = ((value >> 8) & 0xFF) / 255f;
      float a = (value & 0xFF) / 255f;
      return new Color(r, g, b, a);
    }

    public static int RgbaFromColor(Color value) {
      int r = (int)(value.r * 255);
      int g = (int)(value.g * 255);
      int b = (int)(value.b * 255);
      int a = (int)(value.a * 255);

      return (r<<24) | (g<<16) | (b<<8) | a;
    }
  }
}
