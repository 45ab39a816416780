using System.ComponentModel;
using System.Runtime.CompilerServices;

using Common.Interfaces.Enums;
using Common.Interfaces.Core.RemHit;

using Modules.BaseModule.ViewModels.Common;

namespace Modules.BaseModule.ViewModels.RemHit
{
    /// <summary>
    /// Contract for one selectable test-signal view model. Property changes are raised through
    /// INotifyPropertyChanged so the signal view follows the selection.
    /// </summary>
    public interface ISignalsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        ///     Get / Set Signal Type
        /// </summary>
        SignalType SignalType { get; set; }

        /// <summary>
        ///     Test Signal Property
        /// </summary>
        ITestSignal TestSignal { get; set; }

        /// <summary>
        /// Indicates whether this signal viewmodel is selected for the signal view.
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Indicates whether the Track player control is visible.
        /// </summary>
        bool IsFilePlayerVisible { get; }

        /// <summary>
        /// The viewmodel for the Track player control.
        /// </summary>
        MediaPlayerViewModel FilePlayerViewModel { get; }

        /// <summary>
        /// Indicates whether the Cd player control is visible.
        /// </summary>
        bool IsCdPlayerVisible { get; }

        /// <summary>
        /// The viewmodel for the Cd player control.
        /// </summary>
        MediaPlayerViewModel CdPlayerViewModel { get; }
    }
}
