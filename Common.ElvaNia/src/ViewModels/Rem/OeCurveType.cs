/*
 * OcclusionEffect is Open | Occluded, value 3; Undefined is zero.
 */
namespace Common.ElvaNia.Module.ViewModels.Rem
{
    public enum OeCurveType
    {
        Undefined = 0,
        Open = 0x1,
        Occluded = 0x2,
        OcclusionEffect = Open | Occluded,
    }
}
