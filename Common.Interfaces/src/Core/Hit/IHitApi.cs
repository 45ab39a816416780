/*
 * Reports hardware availability and activates or deactivates the HIT control.
 */
namespace Common.Interfaces.Core.Hit
{
    public interface IHitApi
    {
        bool IsHardwareAvailable { get; }
        IHitControl ActivateHitControl();
        void DeactivateHitControl();
    }
}
