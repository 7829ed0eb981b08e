/*
 * Wraps Newtonsoft.Json with the project converters. With trimZero, Serialize omits nulls and
 * default values, writes whole floating values as integers and trims zero Vector2 parts, so an
 * object with A = 0 and B = 2.0 becomes {"B":2}. Colors are hex strings in both directions.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Serializer {
  public static class CustomSerializer {
    [UsedImplicitly] private static JsonConverter _stringEnumConverter = new StringEnumConverter();

    public static string Serialize(object data,
        Formatting formatting = Formatting.None, bool trimZero = true) {
      JsonSerializerSettings serializerSettings = new JsonSerializerSettings();
      if (trimZero) {
        serializerSettings.NullValueHandling = NullValueHandling.Ignore;
        serializerSettings.DefaultValueHandling = DefaultValueHandling.Ignore;
        serializerSettings.Converters.Add(new DecimalJsonConverter());
      }

      // Added whatever trimZero is, so Vector2 is always written as an x/y object; the flag only
      // controls trimming.
      serializerSettings.Converters.Add(new Vector2JsonConverter(trimZero));
      serializerSettings.Converters.Add(new ColorJsonConverter());
      // Line endings are normalized to \n so indented output does not depend on the platform
      // newline.
      return JsonConvert.SerializeObject(data, formatting, serializerSettings).Replace("\r\n", "\n");
    }

    public static T Deserialize<T>(string value) {
      JsonSerializerSettings serializerSettings = new JsonSerializerSettings();
      // Only the Color converter is registered for reading; Vector2 and numbers use Newtonsoft
      // defaults.
      serializerSettings.Converters.Add(new ColorJsonConverter());
      return JsonConvert.DeserializeObject<T>(value, serializerSettings);
    }
  }
}
