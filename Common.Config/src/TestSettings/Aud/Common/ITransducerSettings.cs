using System.ComponentModel;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
namespace Common.Config.TestSettings.Aud.Common
{
    /// <summary>
    /// Interface for device settings
    /// </summary>
    public interface ITransducerSettings : ISettings, INotifyPropertyChanged, System.ICloneable
    {

        #region Properties

        /// <summary>
        /// Gets the used outputs.
        /// </summary>
        /// <value>
        /// The used outputs.
        /// </value>
        Seldavex.MvvmTools.Collections.Interfaces.IObservableCollection<OutputType> UsedOutputs
        { get; }

        #endregion

    }
}
