/*
 * Lets old or alternative enum spellings in JSON map to specific values through a case-insensitive
 * lookup in Map before standard string enum parsing applies.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable disable
namespace Common.SuiteTools
{
  public class JsonCompatibilityStringEnumConverter : StringEnumConverter
  {
    public Dictionary<string, object> Map { get; set; } = new Dictionary<string, object>();

    public override object ReadJson(
      JsonReader reader,
      Type objectType,
      object existingValue,
      JsonSerializer serializer)
    {
      // Setting Map to null turns off the lookup entirely and leaves plain StringEnumConverter
      // behaviour.
      if (this.Map == null)
        return base.ReadJson(reader, objectType, existingValue, serializer);
      if (reader.TokenType == JsonToken.Null)
      {
        // A JSON null is accepted only for a Nullable enum target; a plain enum target throws.
        if (Nullable.GetUnderlyingType(objectType) == null)
          throw new JsonSerializationException();
        return null;
      }
      string tokenText = JToken.Load(reader)?.ToString();
      KeyValuePair<string, object> keyValuePair = this.Map.FirstOrDefault(d => string.Equals(d.Key, tokenText, StringComparison.OrdinalIgnoreCase));
      // A key matches only if its whole text equals the token text, ignoring case; a missing key
      // or a null mapped value falls through to the base reader.
      return keyValuePair.Value ?? base.ReadJson(reader, objectType, existingValue, serializer);
    }
  }
}
