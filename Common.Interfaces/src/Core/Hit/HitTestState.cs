/*
 * Fixed-number test states, 0 to 9, from level calibration through measuring, results, failures
 * and completion.
 */
namespace Common.Interfaces.Core.Hit
{
    public enum HitTestState
    {
        Undefined = 0,
        CalibratingLevel = 1,
        Measuring = 2,
        ResultReady = 3,
        CannotReachLevel = 4,
        TooMuchNoise = 5,
        Complete = 6,
        Ready = 7,
        Finished = 8,
        Error = 9
    }
}
