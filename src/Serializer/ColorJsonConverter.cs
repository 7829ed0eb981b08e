/*
 * Converts UnityEngine.Color to and from a hex string. Writing produces RGBA hex with no leading
 * '#' (pure red becomes "FF0000FF"), and reading accepts that same form back.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Serializer {
  public class ColorJsonConverter : JsonConverter {
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
      String rgba = ColorUtility.ToHtmlStringRGBA((Color) value);
      writer.WriteValue(rgba);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
        JsonSerializer serializer) {
      switch (reader.TokenType) {
        case JsonToken.Null:
          // A JSON null yields new Color(), with all four channels zero.
          return new Color();
        case JsonToken.String:
          JToken token = new JValue(reader.Value);
          return GetColor((string) token);
      }

      // Any token other than null or string, such as a number or an object, fails here.
      throw new JsonSerializationException();
    }

    public override bool CanConvert(Type objectType) {
      return objectType == typeof(Color);
    }

    private static Color GetColor(String value) {
      Color returnValue;
      // Prefixes '#' because ToHtmlStringRGBA omits it; text that fails to parse falls back to
      // white rather than throwing.
      return ColorUtility.TryParseHtmlString('#' + value, out returnValue) ? returnValue : Color.white;
    }
  }
}
