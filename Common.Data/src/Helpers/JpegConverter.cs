/*
 * Json.NET converter that writes Bitmap values as JPEG-encoded byte arrays and reads them back
 * into bitmaps. The quality comes from the constructor or, by default, from the VoSettings
 * configuration, falling back to 90 when no settings are found.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Data.Helpers
{
    public class JpegConverter : JsonConverter
    {
        public JpegConverter()
        {
            var setting = SuiteProps.GetSetting<Config.TestSettings.Vo.VoSettings>();
            m_quality = setting?.JpeqQuality ?? DefaultJpegQuality;
        }

        public JpegConverter(int quality)
        {
            m_quality = quality;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is Bitmap bitmap)
            {
                byte[] imageBytes = BitmapHelper.BitmapToBytes(bitmap, ImageFormat.Jpeg, m_quality);
                // Json.NET writes the byte array as a base64 string, which ReadJson reads back as
                // byte[] before decoding.
                serializer.Serialize(writer, imageBytes);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return BitmapHelper.BytesToBitmap(serializer.Deserialize<byte[]>(reader));
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Bitmap);
        }

        private const int DefaultJpegQuality = 90;

        private readonly int m_quality = DefaultJpegQuality;
    }
}
