using System.ComponentModel;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Collections;

namespace Common.Config.TestSettings.Common
{
    /// <summary>
    /// Interface for signal settings
    /// </summary>
    public interface ISignalSettings : ISettings, INotifyPropertyChanged, System.ICloneable
    {

        #region Properties

        /// <summary>
        /// Gets or sets the signals.
        /// </summary>
        /// <value>
        /// The signals available for this signal.
        /// </value>
        AsyncObservableCollection<SignalType> Signals
        { get; set; }

        /// <summary>
        /// Gets the default signal.
        /// </summary>
        /// <value>
        /// The default signal.
        /// </value>
        SignalType DefaultSignal
        { get; }

        #endregion
    }
}
