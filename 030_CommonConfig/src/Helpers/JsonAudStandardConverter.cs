using System;
using System.Linq;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Config
{
    /// <summary>
    /// Writes an audiometric standard as its name and reads it back as the available standard of
    /// that name; an empty or unknown name reads as the empty standard.
    /// </summary>
    public class JsonAudStandardConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(AudStandard);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value?.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var name = reader.Value as string;
            return AudStandard.AvailableStandards.FirstOrDefault(s => s.ToString() == name) ?? AudStandard.EmptyStandard;
        }
    }
}
