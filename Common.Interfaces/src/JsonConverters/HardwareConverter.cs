using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Common.Interfaces.JsonConverters
{
    /// <summary>
    /// Convert a hardware object to and from its id string.
    /// </summary>
    public class HardwareConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Resolved when the converter is built, so the manager must be registered first.
        /// </summary>
        private readonly IHardwareManager m_hardwareManager;

        /// <summary>
        /// Instantiate a new instance of HardwareConverter
        /// </summary>
        public HardwareConverter()
        {
            m_hardwareManager = SeldavexServiceProvider.Resolve<IHardwareManager>();
        }

        /// <summary>
        /// Converts the object to JSON.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Writes only the Id; a null or non-hardware value writes null.
            writer.WriteValue((value as IHardware)?.Id);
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
            // Ids match without regard to case. No match gives null, and a null id also matches a
            // device whose Id is null.
            return m_hardwareManager.Devices.FirstOrDefault(n => n.Id?.ToLower() == id?.ToLower());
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
            return typeof(IHardware).IsAssignableFrom(objectType);
        }
    }
}
