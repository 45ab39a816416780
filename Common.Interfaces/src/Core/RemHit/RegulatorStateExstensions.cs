/*
 * Boolean shortcuts over regulation states. Stable, InProcess, IsError and IsWarning each test for
 * exactly one RegulationState value. IsStabilizing works on the separate RegulationProcessState
 * and is true for the finding-noise-floor, found-noise-floor and stabilizing stages.
 */
namespace Common.Interfaces.Core.RemHit
{
    public static class RegulatorStateExstensions
    {
        public static bool Stable(this RegulationState state)
        {
            return (state == RegulationState.LevelReached);
        }

        public static bool InProcess(this RegulationState state)
        {
            return state == RegulationState.Regulating;
        }

        public static bool IsError(this RegulationState state)
        {
            return state == RegulationState.Error;
        }

        public static bool IsWarning(this RegulationState state)
        {
            return state == RegulationState.Warning;
        }

        public static bool IsStabilizing(this RegulationProcessState state)
        {
            return (state == RegulationProcessState.FindingNoiseFloor
                 || state == RegulationProcessState.FoundNoiseFloor
                 || state == RegulationProcessState.Stabilizing);
        }
    }
}
