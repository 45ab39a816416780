using System.ComponentModel;

namespace Common.Interfaces.Data
{
	/// <summary>
	/// Base of every stored data item; collections of data follow its changes.
	/// </summary>
	public interface IData : INotifyPropertyChanged
	{
	}
}
