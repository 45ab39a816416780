using System;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.SuiteTools;
using Microsoft.Win32;

namespace Common.Config.Suite
{
    /// <summary>
    /// The room conditions (temperature in °C, relative humidity in %, pressure in kPa) the
    /// calibration is made under. The values start at the reference conditions.
    /// </summary>
    [SettingFlags(SettingFlags.Common)]
    public class EnvironmentSettings : RootSettings
    {
        private double m_temperature = 23;
        private double m_humidity = 50;
        private double m_pressure = 101.325;

        [Group("Environment_Group")]
        [Label("Temperature")]
        public double Temperature { get => m_temperature; set => SetProperty(value, ref m_temperature); }

        [Group("Environment_Group")]
        [Label("Humidity")]
        public double Humidity { get => m_humidity; set => SetProperty(value, ref m_humidity); }

        [Group("Environment_Group")]
        [Label("Pressure")]
        public double Pressure { get => m_pressure; set => SetProperty(value, ref m_pressure); }

        /// <summary>
        /// Hands the values to the device cores, which read them from the program's Var key.
        /// Registry failures are ignored.
        /// </summary>
        public void SaveToRegistry()
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey("Software\\SelviTix\\" + SuiteProps.Configuration.ProgramKey + "\\Var", true))
                {
                    key?.SetValue("Temperature", Temperature.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    key?.SetValue("Humidity", Humidity.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    key?.SetValue("Pressure", Pressure.ToString(System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
