using Common.Interfaces.Core.RemHit;
using Seldavex.MvvmTools.Services;
using Newtonsoft.Json;
using System;

namespace Common.Interfaces.JsonConverters
{
    /// <summary>
    /// The speaker calibration is saved as a reference in the json file.  This child class performs the JSON conversion.
    /// </summary>
    public class SpeakerCalibrationConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Resolved once when the converter is built, so the manager must be registered before
        /// that.
        /// </summary>
        private readonly ISpeakerCalibrationManager m_speakerCalibrationManager;

        /// <summary>
        /// Instantiate a new instance of SpeakerCalibrationConverter
        /// </summary>
        public SpeakerCalibrationConverter(ISpeakerCalibrationManager calManager = null)
        {
            // A manager passed in is used ahead of the registered one.
            m_speakerCalibrationManager = calManager ?? SeldavexServiceProvider.Resolve<ISpeakerCalibrationManager>();
        }

        /// <summary>
        /// Converts the object to JSON.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Only the Guid is stored; a null or non-calibration value writes null.
            writer.WriteValue((value as ISpeakerCalibration)?.Guid);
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
            string guidString = (string)reader.Value;
            // Throws on a string that is not a valid Guid; a JSON null gives null.
            return (guidString == null) ? null : m_speakerCalibrationManager.GetSpeakerCalibration(new Guid(guidString));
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
            if (typeof(ISpeakerCalibration).IsAssignableFrom(objectType))
            {
                return true;
            }

            return false;
        }
    }
}
