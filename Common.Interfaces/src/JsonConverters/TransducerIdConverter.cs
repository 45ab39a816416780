using Common.Interfaces.Core.Aud;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Common.Interfaces.JsonConverters
{

    /// <summary>
    /// Converter the transducer objects to their id string
    /// </summary>
    public class TransducerIdConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Converts the object to JSON.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Only the Id is stored; a null or non-transducer value writes null.
            writer.WriteValue((value as ITransducer)?.Id);
        }

        /// <summary>
        /// Reads the JSON representation of the object.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="objectType">Type of the object.</param>
        /// <param name="existingValue">The existing value of object being read.</param>
        /// <param name="serializer">The calling serializer.</param>
        /// <returns>
        /// The object value.
        /// </returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string id = (string)reader.Value;
            // The manager is fetched on the first read and kept, so a converter built before
            // IAudCore is registered still works.
            if (m_transducerManager == null)
            {
                IAudCore audCore = SeldavexServiceProvider.Resolve<IAudCore>();
                m_transducerManager = audCore.TransducerManager;
            }
            // Unlike HardwareConverter, this match is case-sensitive; no match gives null.
            return m_transducerManager.Transducers.FirstOrDefault(n => n.Id == id);
        }

        /// <summary>
        /// Determines whether an object of a given type can be converted using this converter.
        /// </summary>
        /// <param name="objectType">Type of the object.</param>
        /// <returns>
        ///   <c>true</c> if this instance can convert the specified object type; otherwise, <c>false</c>.
        /// </returns>
        public override bool CanConvert(Type objectType)
        {
            return typeof(ITransducer).IsAssignableFrom(objectType);
        }

        private ITransducerManager m_transducerManager;

    }

}
