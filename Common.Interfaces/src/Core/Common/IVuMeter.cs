/*
 * Delivers input-level readings to callbacks registered per input type while active; callbacks can
 * be removed per input, by delegate alone, or all together.
 */
namespace Common.Interfaces.Core.Common
{
    public delegate void VuLevelChangedDelegate(Interfaces.Enums.InputType signal, double level);

    public interface IVuMeter
    {
        int Period { get; set; }
        bool IsActive { set; get; }
        double AveragingTime { get; set; }
        void RegisterCallback(Interfaces.Enums.InputType inputType, VuLevelChangedDelegate callback);
        void UnRegisterCallback(Interfaces.Enums.InputType inputType, VuLevelChangedDelegate callback);
        void UnRegisterCallback(VuLevelChangedDelegate callback);
        void UnRegisterCallbacks();
    }
}
