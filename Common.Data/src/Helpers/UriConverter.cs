/*
 * Json.NET converter for Uri values: it writes a Uri as its original string, or as null, and reads
 * a string back into a Uri, trying an absolute Uri first and then any kind.
 */
using System;
using Newtonsoft.Json;

namespace Common.Data.Helpers
{
    public class UriConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType.Equals(typeof(Uri));

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                switch (reader.TokenType)
                {
                    case JsonToken.String:
                        return CreateUri((string) reader.Value);

                    case JsonToken.Null:
                        return null;
                    default:
                        string message = $"Unable to deserialize Uri from token type {reader.TokenType}";
                        throw new InvalidOperationException(message);
                }
            }
            catch (Exception)
            {
            }

            // Every failure in the switch, whether an unsupported token or a string that no Uri
            // kind accepts, is caught above and ends in this exception.
            throw new InvalidOperationException("Unhandled case for UriConverter. Check to see if this converter has been applied to the wrong serialization type.");
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is null)
            {
                writer.WriteNull();
                return;
            }

            if (value is Uri uri)
            {
                // OriginalString keeps the text as it was given, so reading it back yields the
                // same string.
                writer.WriteValue(uri.OriginalString);
                return;
            }

            throw new InvalidOperationException("Unhandled case for UriConverter. Check to see if this converter has been applied to the wrong serialization type.");
        }

        private static Uri CreateUri(string uriString)
        {
            if (!Uri.TryCreate(uriString, UriKind.Absolute, out var uri))
            {
                if (!Uri.TryCreate(uriString, UriKind.RelativeOrAbsolute, out uri))
                {
                    string message = $"Unable to determine proper UriKind for Uri {uriString}";
                    throw new InvalidOperationException(message);
                }
            }
            return uri;
        }
    }
}
