/*
 * A GraphLine that is always built as a dynamic line, with pixel snapping turned off.
 */
namespace Seldavex.WpfGraph {
    public class LiveGraphLine : GraphLine {
        public LiveGraphLine() : base(true) {
        }
    }
}
