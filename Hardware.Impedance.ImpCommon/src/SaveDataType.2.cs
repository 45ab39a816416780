/*
 * Names which data a save covers: all of it, the last, or unsaved.
 */
namespace Hardware.Impedance.ImpCommon
{
    public enum SaveDataType
    {
        All,
        Last,
        Unsaved
    };
}
