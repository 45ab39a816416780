namespace Modules.RemModule.ViewModels.Sampling
{
    /// <summary>
    /// Which microphone's samples a sampling curve draws.
    /// </summary>
    public enum SamplingCurveType
    {
        Probe,
        Reference
    }
}
