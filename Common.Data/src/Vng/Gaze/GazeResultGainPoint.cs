/*
 * Holds the left-eye and right-eye gain lists by reference, exactly as passed, with Direction
 * starting at 1 and Speed at 0 until set.
 */
using System.Collections.Generic;

namespace Common.Data.Vng.Gaze
{
    public class GazeResultGainPoint
    {
        public int Direction { get; set; }
        public int Speed { get; set; }
        public IList<double> LeftEyeGains { get; set; }
        public IList<double> RightEyeGains { get; set; }

        public GazeResultGainPoint(List<double> leftGains, List<double> rightGains)
        {
            Direction = 1;
            LeftEyeGains = leftGains;
            RightEyeGains = rightGains;
        }
    }
}
