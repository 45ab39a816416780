/*
 * Fixes the generic curve's point type to GraphPoint and keeps both of its constructors.
 */
using System.ComponentModel;

namespace Seldavex.WpfGraph
{
    public class GraphCurve : GenericGraphCurve<GraphPoint>, INotifyPropertyChanged
    {
        public GraphCurve()
        {
        }

        public GraphCurve(bool dynamicCurve) : base(dynamicCurve)
        {
        }
    }
}
