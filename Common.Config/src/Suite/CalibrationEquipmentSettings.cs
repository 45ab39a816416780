/*
 * Holds one piece of calibration equipment as a global setting: a name, a serial and an optional
 * calibration date, each changed through SetProperty. ToString renders them as a one-line summary,
 * and null values are left out when the object is written to JSON.
 */
namespace Common.Config.Suite
{
    using System;
    using Attributes;
    using Seldavex.MvvmTools.Converters;
    using Interfaces.Enums;
    using Interfaces.Setup;
    using Newtonsoft.Json;

    [SettingFlags(SettingFlags.Global)]
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class CalibrationEquipmentSettings : Settings
    {
        private string m_name;
        private string m_serial;
        private DateTime? m_time;

        [Label("Name_Desc")]
        [MinWidth(200)]
        public string Name
        {
            get => m_name;
            set => SetProperty(value, ref m_name);
        }

        [Label("Serial_Desc")]
        [MinWidth(200)]
        public string Serial
        {
            get => m_serial;
            set => SetProperty(value, ref m_serial);
        }

        [Label("CalibrationDate_Desc")]
        [View(ViewType.DateTime)]
        public DateTime? CalibrationDate
        {
            get => m_time;
            set => SetProperty(value, ref m_time);
        }

        public override string ToString()
        {
            // Without a name the summary is empty, even when a serial or a date is set.
            if (string.IsNullOrEmpty(Name))
            {
                return string.Empty;
            }
            var result = Name;
            if (!string.IsNullOrEmpty(Serial))
            {
                result += $",{Serial}";
            }
            if (CalibrationDate != null)
            {
                // The serial follows a comma with no space, and the date follows a comma and a
                // space in the current culture's short date format. For example, Name "X", Serial
                // "42" and a date give "X,42, " followed by that date.
                result += $", {((DateTime)CalibrationDate).ToShortDateString()}";
            }
            return result;
        }
    }
}
