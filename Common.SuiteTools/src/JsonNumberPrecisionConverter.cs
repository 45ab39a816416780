/*
 * Writes double, float and decimal values rounded to Precision decimal places. With Optional set,
 * results that come out whole are written as integers instead. The converter is write-only:
 * CanRead is left at false, so Json.NET reads these numbers itself.
 */
using Newtonsoft.Json;
using System;

#nullable disable
namespace Common.SuiteTools
{
  public class JsonNumberPrecisionConverter : JsonConverter
  {
    public override bool CanWrite { get; } = true;

    public JsonNumberPrecisionConverter(int precision, bool optional)
    {
      this.Precision = precision;
      this.Optional = optional;
    }

    public JsonNumberPrecisionConverter(int precision)
      : this(precision, false)
    {
    }

    /// <summary>
    /// The default is one decimal place, with whole results still written as floating-point
    /// numbers.
    /// </summary>
    public JsonNumberPrecisionConverter()
      : this(1, false)
    {
    }

    public int Precision { get; set; }

    public bool Optional { get; set; }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      if (value.GetType() == typeof (double) || value.GetType() == typeof (float))
      {
        // Midpoints round away from zero, so 2.25 becomes 2.3 with precision 1, and -2.25 becomes
        // -2.3.
        double rounded = Math.Round(Convert.ToDouble(value), this.Precision, MidpointRounding.AwayFromZero);
        // The wholeness test is done after rounding, so 2.96 with precision 1 becomes 3.0 and is
        // written as the integer 3.
        if (this.Optional && this.IsWhole(rounded))
        {
          writer.WriteValue((long) rounded);
        }
        else
          writer.WriteValue(rounded);
      }
      else if (value.GetType() == typeof (Decimal))
      {
        Decimal rounded = Math.Round((Decimal) value, this.Precision, MidpointRounding.AwayFromZero);
        if (this.Optional && this.IsWhole(rounded))
        {
          writer.WriteValue((long) rounded);
        }
        else
          writer.WriteValue(rounded);
      }
      else
        serializer.Serialize(writer, value);
    }

    private bool IsWhole(Decimal value) => Math.Truncate(value) == value;

    private bool IsWhole(double value) => Math.Truncate(value) == value;

    public override object ReadJson(
      JsonReader reader,
      Type objectType,
      object existingValue,
      JsonSerializer serializer)
    {
      throw new NotSupportedException();
    }

    public override bool CanRead { get; }

    public override bool CanConvert(Type type)
    {
      return type == typeof (double) || type == typeof (float) || type == typeof (Decimal);
    }
  }
}
