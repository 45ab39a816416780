/*
 * The base for data objects, combining IData, change notification and cloning; HasNewData and
 * IsModified are settable, while HasData is read-only.
 */
using System;
using System.ComponentModel;

namespace Common.Interfaces.Data
{
	public interface IObservableData : IData, INotifyPropertyChanged, ICloneable
	{
		bool HasData { get; }

		bool HasNewData { get; set; }

		bool IsModified { get; set; }
	}
}
