/*
 * Three exclusive values from 0 to 2; Coupler is the zero default.
 */
namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public enum RecdCurveType
    {
        Coupler = 0x0,
        Ear = 0x1,
        RECD = 0x2,
    }
}
