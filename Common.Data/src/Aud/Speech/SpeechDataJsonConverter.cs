/*
 * Deserializes the Data collections of the word recognition and speech recognition data sets by
 * populating an instance with type name handling switched off, then restores the serializer's
 * previous setting; writing is handed straight back to the serializer.
 */
using Common.Data.Aud.SpeechRecognition;
using Common.Data.Aud.WordRecognition;
using Newtonsoft.Json;
using System;

namespace Common.Data.Aud.Speech
{
    public class SpeechDataJsonConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The setting is saved first so it can be put back after Populate, leaving the
            // serializer as it was for the rest of the document.
            var typeNameHandling = serializer.TypeNameHandling;
            serializer.TypeNameHandling = TypeNameHandling.None;
            if (existingValue == null)
                existingValue = Activator.CreateInstance(objectType);
            serializer.Populate(reader, existingValue);
            serializer.TypeNameHandling = typeNameHandling;
            return existingValue;
        }

        public override bool CanConvert(Type objectType)
        {
            // Matches the declared type of each set's Data property, read through reflection, so
            // the converter follows those property types rather than naming a class.
            return objectType == typeof(WordRecognitionDataSet).GetProperty(nameof(WordRecognitionDataSet.Data)).PropertyType ||
                objectType == typeof(SpeechRecognitionDataSet).GetProperty(nameof(SpeechRecognitionDataSet.Data)).PropertyType;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
