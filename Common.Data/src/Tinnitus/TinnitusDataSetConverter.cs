using Common.Data.Helpers;
using Common.Data.Tinnitus;
using Common.SuiteTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Common.Data.Tinnitus
{
    /// <summary>
    /// Read-only converter for the Data property: the written collection (or an array) becomes
    /// points, a byte token is moved into LegacyData on the current Target.
    /// </summary>
    public class TinnitusDataSetConverter : JsonConverter
    {
        public static TinnitusDataSet Target;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (objectType == typeof(AsyncObservableDataCollection<TinnitusPoint>))
            {
                try
                {
                    if (reader.TokenType == JsonToken.StartObject || reader.TokenType == JsonToken.StartArray)
                    {
                        JToken dataObject = JToken.Load(reader);
                        // Passing the serializer keeps converters on TinnitusPoint members, such
                        // as the frequency precision converter, in effect.
                        return dataObject.ToObject<AsyncObservableDataCollection<TinnitusPoint>>(serializer);
                    }
                    else if (reader.TokenType == JsonToken.Bytes)
                    {
                        JToken dataObject = JToken.Load(reader);
                        byte[] data = dataObject.ToObject<byte[]>();
                        // Relies on Target having been set by TinnitusDataSet.OnDeserializing;
                        // Target is static, so reads on more than one thread at a time share it.
                        Target.LegacyData = data;
                    }
                }
                catch (Exception ex)
                {
                    // A failed read is logged and yields an empty collection rather than aborting
                    // the whole data set.
                    ErrorLogger.Log("TinnitusData", ex);
                }
                // Legacy bytes and failures both leave Data empty, never null.
                return new AsyncObservableDataCollection<TinnitusPoint>();
            }
            return null;
        }

        /// <summary>
        /// Writing falls back to default serialization, so Data is written as the collection object.
        /// </summary>
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            => throw new NotSupportedException();

        public override bool CanConvert(Type type) => type == typeof(AsyncObservableDataCollection<TinnitusPoint>);
    }
}
