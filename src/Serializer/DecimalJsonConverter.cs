/*
 * Write-only converter for decimal, float and double that prints whole values without a fractional
 * part, so 3.0 is written as 3 and 2.5 as 2.5. CanRead is false, so Newtonsoft reads these types
 * itself and ReadJson is never reached.
 */
using System;
using Newtonsoft.Json;

namespace Serializer {
  public class DecimalJsonConverter : JsonConverter {
    public override bool CanRead => false;

    public override object ReadJson(JsonReader reader, Type type, object existingValue,
        JsonSerializer serializer) {
      throw new NotImplementedException();
    }

    public override bool CanConvert(Type type) {
      return type == typeof(decimal) || type == typeof(float) || type == typeof(double);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
      // Whole values pass through Int64, so a whole value outside long range, such as 1e20 or
      // infinity, throws OverflowException. WriteRawValue emits the text unquoted.
      string jsonValue = IsWholeValue(value) ? JsonConvert.ToString(Convert.ToInt64(value)) : JsonConvert.ToString(value);
      writer.WriteRawValue(jsonValue);
    }

    private static bool IsWholeValue(object value) {
      switch (value) {
        // A decimal counts as whole only when its scale is zero, so 3m is written as 3 but 3.00m
        // keeps its scale and is written as 3.00.
        case decimal decimalValue:
          int[] bits = decimal.GetBits(decimalValue);
          // bits[3]
          // | bit index | description |
          // -------------------------------------------
          // | 0-15      | unused      |
          // | 16-23     | exponent    | => BitConverter.GetBytes(bits[3])[2]
          // | 24-30     | unused      |
          // | 31        | sign        |
          // -------------------------------------------
          // https://en.wikipedia.org/wiki/Single-precision_floating-point_format
          // https://en.wikipedia.org/wiki/Double-precision_floating-point_format
          // https://msdn.microsoft.com/en-us/library/system.decimal.getbits.aspx
          return (bits[3] >> 16 & 0xFF) == 0;
        // The float is widened to double for Math.Truncate; NaN never equals itself, so NaN is not
        // treated as whole.
        case float floatValue:
          return floatValue == Math.Truncate(floatValue);
        case double doubleValue:
          return doubleValue == Math.Truncate(doubleValue);
        default:
          return false;
      }
    }
  }
}
