/*
 * Two-way mapping between a stored setting value and the T shown in the UI.
 */
namespace Common.SettingsUi.ViewModels
{
    public interface IValueConverter<T> where T : class
    {
        T ToValue(object o);
        object FromValue(T p);
    }
}
