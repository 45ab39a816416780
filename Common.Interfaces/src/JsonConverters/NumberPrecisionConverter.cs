using System;
using System.Collections.Generic;

namespace Common.Interfaces.JsonConverters
{
    /// <summary>
    /// Converter to set the number of decmals in the JSON serialized data
    /// </summary>
    public class NumberPrecisionConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Create a converter with the given precision and optional mode
        /// </summary>
        /// <param name="precision">Number of decimals</param>
        /// <param name="optional">Set to true if not whole numbers shall only appross decimals, etc 23.7 is saved but 23 will still be 23</param>
        public NumberPrecisionConverter(int precision, bool optional)
        {
            Precision = precision;
            Optional = optional;
        }

        /// <summary>
        /// Create a non optional converter
        /// </summary>
        /// <param name="precision">Number of decimals</param>
        public NumberPrecisionConverter(int precision) : this(precision, false)
        {
        }

        /// <summary>
        /// Create a converter with one decimal precision and not optional
        /// </summary>
        public NumberPrecisionConverter() : this(1, false)
        {
        }

        /// <summary>
        /// Gets if this converter supports writing
        /// </summary>
        public override bool CanWrite { get; } = true;

        /// <summary>
        /// Gets and sets number of decmials
        /// </summary>
        public int Precision
        {
            get; set;
        }

        /// <summary>
        /// True if not whole numbers shall only appross decimals, etc 23.7 is saved but 23 will still be 23
        /// </summary>
        public bool Optional
        {
            get;
            set;
        }

        /// <summary>
        /// Rounds away from zero, so with precision 1, 2.25 becomes 2.3 and -2.25 becomes -2.3.
        /// </summary>
        private object ConvertValue(object value)
        {
            if (value is double || value is float)
            {
                // A float is widened to double before rounding, so the written value is always a
                // double or an int, never a float.
                double convertValue = Math.Round(Convert.ToDouble(value), Precision, MidpointRounding.AwayFromZero);
                // With Optional set, 23.04 at precision 1 rounds to 23.0 and is written as the
                // integer 23.
                if (Optional && IsWhole(convertValue))
                {
                    // The cast to int overflows for whole values beyond the int range.
                    return ((int)convertValue);
                }
                return convertValue;
            }
            if (value is decimal)
            {
                decimal convertValue = Math.Round((decimal)value, Precision, MidpointRounding.AwayFromZero);
                if (Optional && IsWhole(convertValue))
                {
                    // Going through long drops the scale, so 23.0m is written as 23 rather than
                    // 23.0.
                    return ((decimal)((long)convertValue));
                }
                return convertValue;
            }
            // Values of any other type come back unchanged.
            return value;
        }

        /// <summary>
        /// Returns false for values that are not numbers so the caller can fall back to the
        /// serializer.
        /// </summary>
        private bool WriteValue(Newtonsoft.Json.JsonWriter writer, object value)
        {
            if (value is double || value is float || value is decimal)
            {
                writer.WriteValue(ConvertValue(value));
                return true;
            }
            return false;
        }

        private void WriteArray<T>(Newtonsoft.Json.JsonWriter writer, IList<T> values)
        {
            if (values == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartArray();

            // Elements are written only through WriteValue; any element that is not a number
            // writes nothing.
            foreach (T v in values)
            {
                WriteValue(writer, v);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Write json
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="value"></param>
        /// <param name="serializer"></param>
        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            // Only real arrays take this path; a List<double> is not an array and goes to the
            // serializer.
            if (value != null && value.GetType().IsArray)
            {
                if (value is IList<double> doubleArray)
                {
                    WriteArray(writer, doubleArray);
                    return;
                }
                if (value is IList<float> floatArray)
                {
                    WriteArray(writer, floatArray);
                    return;
                }
                if (value is IList<decimal> decimalArray)
                {
                    WriteArray(writer, decimalArray);
                    return;
                }

                // Arrays of other element types go to the serializer unchanged.
                serializer.Serialize(writer, value);
                return;
            }

            if (!WriteValue(writer, value))
            {
                serializer.Serialize(writer, value);
            }
        }

        private bool IsWhole(decimal value)
        {
            return Math.Truncate(value) == value;
        }

        private bool IsWhole(double value)
        {
            return Math.Truncate(value) == value;
        }

        /// <summary>
        /// Read json
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="objectType"></param>
        /// <param name="existingValue"></param>
        /// <param name="serializer"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // CanRead is false, so Json.NET never calls this and reads these values by default.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets if this converter can read
        /// </summary>
        public override bool CanRead { get; }

        /// <summary>
        /// Gets if this converter can convert the given type
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public override bool CanConvert(Type type)
        {
            // Arrays are not listed, so array handling applies only when the converter is set on a
            // member by attribute.
            return type == typeof(double) || type == typeof(float) || type == typeof(decimal);
        }
    }
}
