/*
 * An observable sequence of IDataSet objects tagged with a module, an earside, device details, a
 * client and an optional group date; CalibrationDate is read-only and nullable.
 */
using System;
using Common.Interfaces.Enums;
using Seldavex.MvvmTools.Collections.Interfaces;

namespace Common.Interfaces.Data
{
	public interface ISessionData : IObservableEnumerable<IDataSet>, IObservableData
	{
		ModuleId ModuleId { get; }

		Earside Earside { get; }

		Version Version { get; set; }

		string Description { get; }

		DateTime CreationDate { get; set; }

		string DeviceName { get; set; }

		string DeviceSerial { get; set; }

		DateTime? CalibrationDate { get; }

		IClient Client { get; set; }

		DateTime? Group { get; set; }
	}
}
