/*
 * Writes UnityEngine.Vector2 as an {x, y} object. With trimZero, a zero vector becomes {}, zero
 * components are dropped and whole components are written as integers, so (0, 3) becomes {"y":3}
 * and (2, 0.5) becomes {"x":2,"y":0.5}. Without trimZero, both components are always written as
 * floats.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Serializer {
  public class Vector2JsonConverter : JsonConverter {
    private readonly bool _trimZero;

    public Vector2JsonConverter(bool trimZero) {
      _trimZero = trimZero;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
      Vector2 myValue = (Vector2) value;
      if (_trimZero && myValue == Vector2.zero) {
        writer.WriteStartObject();
        writer.WriteEndObject();
        return;
      }

      writer.WriteStartObject();
      Put("x", myValue.x, writer);
      Put("y", myValue.y, writer);
      writer.WriteEndObject();
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
        JsonSerializer serializer) {
      // Does not read the JSON token; it returns existingValue cast back to Vector2.
      return (Vector2) existingValue;
    }

    public override bool CanConvert(Type objectType) {
      return objectType == typeof(Vector2);
    }

    private void Put(string name, float val, JsonWriter writer) {
      if (_trimZero && val == 0) return;

      writer.WritePropertyName(name);
      // The float is widened to double for Truncate; a whole value beyond long range makes
      // Convert.ToInt64 throw OverflowException.
      if (_trimZero && val == Math.Truncate(val)) {
        writer.WriteValue(Convert.ToInt64(val));
      }
      else {
        writer.WriteValue(val);
      }
    }
  }
}
