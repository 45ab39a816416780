using System.ComponentModel;

namespace Common.Config.TestSettings.Rem
{
    /// <summary>
    /// Threshold and UCL are switched separately; either, both or neither may be shown.
    /// </summary>
    public interface IRemThresholdOverlaySettings : INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether threshold should be shown.
        /// </summary>
        bool ShowThreshold { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether ucl should be shown.
        /// </summary>
        bool ShowUcl { get; set; }

        #endregion
    }
}
