/*
 * Adds a settable maximum frequency and a tone frequency switch to the graph view model.
 */
namespace Common.ElvaNia.Module.ViewModels.Hit
{
    public interface IHitFrequencyGraphViewModel : IHitGraphViewModel
    {
        int MaxFrequency { get; set; }
        bool IsToneFrequencyEnabled { get; set; }
    }
}
