/*
 * Holds three optional readings and converts them to and from semicolon-separated key=value text.
 * An empty part, as ToString writes for a missing value, parses back to null.
 */
using System.Globalization;
using Common.Interfaces.Core.Common;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Cores.Core.Common
{
    /// <summary>
    /// Temperature [°C], atmospheric pressure [kPa] and humidity (0..1) at calibration time. The
    /// text form is "T=23.0;P=101.3;H=0.45", a missing value leaves its part empty.
    /// </summary>
    public class EnvironmentalConditions : PropertyChangeHelper, IEnvironmentalConditions
    {
        private double? m_temperature;
        private double? m_pressure;
        private double? m_humidity;

        public double? Temperature { get => m_temperature; set => SetProperty(value, ref m_temperature); }

        public double? Pressure { get => m_pressure; set => SetProperty(value, ref m_pressure); }

        public double? Humidity { get => m_humidity; set => SetProperty(value, ref m_humidity); }

        public void Parse(string s)
        {
            // Every value starts as null, so a key absent from the text clears that property
            // rather than keeping its old value.
            double? temperature = null, pressure = null, humidity = null;
            foreach (var part in (s ?? string.Empty).Split(';'))
            {
                var pair = part.Split('=');
                // Parts without exactly one '=', or whose number the invariant culture rejects,
                // are skipped: "T=23,5" and "P=" both leave their value null.
                if (pair.Length != 2 || !double.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                    continue;
                // Keys are trimmed and matched ignoring case, so " t=20" sets the temperature;
                // unknown keys are ignored and a repeated key keeps its last value.
                switch (pair[0].Trim().ToUpperInvariant())
                {
                    case "T": temperature = value; break;
                    case "P": pressure = value; break;
                    case "H": humidity = value; break;
                }
            }

            Temperature = temperature;
            Pressure = pressure;
            Humidity = humidity;
        }

        public override string ToString()
        {
            // A null value formats as nothing: with only pressure 101.3 set the text is
            // "T=;P=101.3;H=".
            return string.Format(CultureInfo.InvariantCulture, "T={0};P={1};H={2}", m_temperature, m_pressure, m_humidity);
        }
    }
}
