namespace Seldavex.WpfGraph
{
    /// <summary>
    /// A live graph curve.
    /// </summary>
    public class LiveGraphCurve : GraphCurve
    {
        #region Constructor

        /// <summary>
        /// Passing true turns off pixel snapping on the path.
        /// </summary>
        public LiveGraphCurve() : base(true)
        {
        }

        #endregion Constructor
    }
}
