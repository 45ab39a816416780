/*
 * Internal content kinds for Vng views; Undefined is the zero default.
 */
namespace Common.ElvaNia.Module.Views.Vng
{
    internal enum ContentType
    {
        Undefined,
        Saccade,
    }
}
