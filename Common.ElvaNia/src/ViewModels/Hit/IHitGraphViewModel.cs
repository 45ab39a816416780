/*
 * Minimal graph view model with only a settable ear side and no change notification.
 */
using Common.Interfaces.Enums;

namespace Common.ElvaNia.Module.ViewModels.Hit
{
    public interface IHitGraphViewModel
    {
        Earside Earside { get; set; }
    }
}
