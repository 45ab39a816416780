/*
 * Makes Json.NET deserialize any member declared as IType as the concrete OType, for example an
 * interface-typed property read into its implementing class.
 */
using Newtonsoft.Json;
using System;

#nullable disable
namespace Common.SuiteTools
{
  public class JsonGenericTypeConverter<IType, OType> : JsonConverter
  {
    public override object ReadJson(
      JsonReader reader,
      Type objectType,
      object existingValue,
      JsonSerializer serializer)
    {
      return serializer.Deserialize<OType>(reader);
    }

    public override bool CanConvert(Type objectType) => objectType == typeof (IType);

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      // Writing just hands the runtime value back to the serializer, so it is written according to
      // its actual type.
      serializer.Serialize(writer, value);
    }
  }
}
