using System.ComponentModel;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Provides interface to environmental conditions.
    /// </summary>
    public interface IEnvironmentalConditions : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns or sets temperature in Celsius.
        /// </summary>
        double? Temperature { get; set; }

        /// <summary>
        /// Returns or sets atmospheric pressure in kPa.
        /// </summary>
        double? Pressure { set; get; }

        /// <summary>
        /// Returns or sets humidity as a ratio (0..1).
        /// </summary>
        double? Humidity { get; set; }

        /// <summary>
        /// Parses a conditions string.
        /// </summary>
        /// <param name="s">String to parse.</param>
        void Parse(string s);

        /// <summary>
        /// Converts environmental data to a string.
        /// </summary>
        /// <returns>String containing environmental conditions data.</returns>
        new string ToString();
    }
}
