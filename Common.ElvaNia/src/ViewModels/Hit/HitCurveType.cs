using Seldavex.MvvmTools.Converters;

namespace Common.ElvaNia.Module.ViewModels.Hit
{
    [EnumName("CurveType")]
    public enum HitCurveType
    {
        /// <summary>
        /// First member, so it is the default value.
        /// </summary>
        Undefined,
        Output,
        Input,
        Gain,         // This is the measured gain
        Spl,          // Short for SPL90 curve. 
        EqSpl,        // This is the 'dummy' EqSPL curve
        Io,
        Current
    }
}
