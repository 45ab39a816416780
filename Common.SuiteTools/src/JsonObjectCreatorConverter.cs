/*
 * Lets Json.NET deserialize a target such as an interface by building the instance with a supplied
 * factory and then filling its members from the JSON object. Writing is not handled, because
 * CanWrite is false.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

#nullable disable
namespace Common.SuiteTools
{
  public class JsonObjectCreatorConverter<IType> : JsonConverter
  {
    private readonly Func<IType> m_createFunc;

    public JsonObjectCreatorConverter(Func<IType> createFunc) => this.m_createFunc = createFunc;

    public override object ReadJson(
      JsonReader reader,
      Type objectType,
      object existingValue,
      JsonSerializer serializer)
    {
      // A JSON null yields null without calling the factory.
      if (reader.TokenType == JsonToken.Null)
        return null;
      // The whole object is buffered first, so that Populate can read its members through a new
      // reader into the freshly created instance.
      JObject jobject = JObject.Load(reader);
      IType instance = this.m_createFunc();
      serializer.Populate(jobject.CreateReader(), instance);
      return instance;
    }

    public override bool CanConvert(Type objectType) => objectType == typeof (IType);

    public override bool CanWrite => false;

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      serializer.Serialize(writer, value);
    }
  }
}
