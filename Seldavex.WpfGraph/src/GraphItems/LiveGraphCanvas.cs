using System.ComponentModel;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// A live graph canvas to draw things inside a graph with SnapsToDevicePixels disabled and UseLayoutRounding enabled.
    /// </summary>
    public class LiveGraphCanvas : GraphCanvas, IGraphContent, INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// Passing true turns off pixel snapping and turns on layout rounding.
        /// </summary>
        public LiveGraphCanvas() : base(true)
        {
        }

        #endregion Constructor
    }
}
