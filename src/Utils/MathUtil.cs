using Data;
using UnityEngine;

namespace Utils {
  public class MathUtil {
    public static void Swap(ref float a, ref float b) {
      float c = a;
      a = b;
      b = c;
    }

    /// <summary>
    /// Calculates relative angle of rotation object B relative to object A
    /// </summary>
    /// <param name="a">Object from which coordinate system is taken</param>
    /// <param name="b">Object whos' angle must be calculated</param>
    /// <returns>Angle in degrees in range [-180, 180]</returns>
    public static float RelativeAngle(GameObject a, GameObject b) {
      Vector2 v1 = (Vector2) a.transform.up;
      Vector2 v2 = (Vector2) (b.transform.position - a.transform.position);
      // atan2(cross, dot) gives the signed angle from a's up vector to the direction towards b.
      float angle = Mathf.Atan2(v1.x * v2.y - v2.x * v1.y, v1.x * v2.x + v1.y * v2.y);
      // Atan2 already returns a value within ±π, so the modulo leaves it unchanged.
      angle = angle % (2 * Mathf.PI) * Mathf.Rad2Deg;
      return angle;
    }

    /// <summary>
    /// Hard price scales with the fraction of the soft cost still missing. For example, softAmount
    /// 300 against softCost 1000 with hardCost 50 gives ceil(50 × 0.7) = 35. softCost must not be
    /// 0.
    /// </summary>
    public static int ShipPriceSoftToHardWithDiscount(Blueprint bp, long softAmount, long softCost, long hardCost) {
      float discount = 1f - softAmount / (float) softCost;
      return Mathf.CeilToInt(hardCost * discount);
    }
  }
}
