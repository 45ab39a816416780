/*
 * Lets observable data report, for each property name, whether data or UI observation ignores it.
 */
namespace Common.Interfaces.Data
{
	public interface IIgnorableObservableData : IObservableData
	{
		bool IgnoreDataObservableProperty(string propertyName);

		bool IgnoreUiObservableProperty(string propertyName);
	}
}
