/*
 * Maps declared types to concrete types for deserialization, using pairs given to a constructor or
 * added later. CanConvert claims only declared types that appear in the list, and ReadJson
 * deserializes into the matching concrete type.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable disable
namespace Common.SuiteTools
{
  public class JsonTypeConverter : JsonConverter
  {
    /// <summary>
    /// This stays null after the parameterless constructor, or with a null array, until the first
    /// Add call creates it.
    /// </summary>
    private List<(Type, Type)> m_types;

    public JsonTypeConverter()
    {
    }

    public JsonTypeConverter(Tuple<Type, Type>[] types)
    {
      this.m_types = types == null ? null : types.Select(t => (t.Item1, t.Item2)).ToList();
    }

    public JsonTypeConverter(params (Type iType, Type oType)[] types)
    {
      this.m_types = types == null ? null : types.ToList();
    }

    public void Add(Type iType, Type oType)
    {
      if (this.m_types == null)
        this.m_types = new List<(Type, Type)>();
      this.m_types.Add((iType, oType));
    }

    public void Add<IType, OType>() => this.Add(typeof (IType), typeof (OType));

    public void Add(Tuple<Type, Type> type) => this.Add(type.Item1, type.Item2);

    public override object ReadJson(
      JsonReader reader,
      Type objectType,
      object existingValue,
      JsonSerializer serializer)
    {
      // The first pair with an exact type match wins, so of two pairs with the same declared type,
      // the one added earlier is used. CanConvert keeps unlisted types from reaching this point.
      return serializer.Deserialize(reader, this.m_types.First(x => x.Item1 == objectType).Item2);
    }

    public override bool CanConvert(Type objectType)
    {
      // A null list makes the converter claim no type at all.
      return this.m_types != null && this.m_types.Any(x => x.Item1 == objectType);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      serializer.Serialize(writer, value);
    }
  }
}
