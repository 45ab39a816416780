using Seldavex.WpfGraph;
using Xunit;

namespace Tests.SeldavexWpfGraph
{
    public class GraphScaleTests
    {
        [Fact]
        public void MapsLogarithmicXAndInvertedYBothWays()
        {
            // Audiogram: 125..8000 Hz over 600 px puts 1000 Hz (three octaves up) in the middle.
            Assert.Equal(300.0, GraphScale.ToScreen(1000, 125, 8000, 600, true, false), 6);
            Assert.Equal(200.0, GraphScale.ToScreen(500, 125, 8000, 600, true, false), 6);
            Assert.Equal(1000.0, GraphScale.ToGraph(300, 125, 8000, 600, true, false), 6);

            // Levels 120 (MinY, bottom) .. -10 (MaxY, top) over 260 px: -10 at the top edge.
            Assert.Equal(0.0, GraphScale.ToScreen(-10, 120, -10, 260, false, true), 6);
            Assert.Equal(130.0, GraphScale.ToScreen(55, 120, -10, 260, false, true), 6);
            Assert.Equal(120.0, GraphScale.ToGraph(260, 120, -10, 260, false, true), 6);
        }
    }
}
