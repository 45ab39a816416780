namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// Where a REM measurement stands, shown as the test's status text.
    /// </summary>
    public enum TestState
    {
        Undefined,
        Ready,
        CalibratingLevel,
        Measuring,
        WaitingForUser,
        CannotReachLevel,
        TooMuchNoise
    }
}
