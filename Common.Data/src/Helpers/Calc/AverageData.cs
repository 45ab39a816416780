/*
 * Callback signature: two values passed by reference plus a double weight.
 */
namespace Common.Data.Helpers.Calc
{
    public delegate void AverageAction<T>(ref T newValue, ref T oldValue, double alpha);
}
