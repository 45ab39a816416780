using BaseModule.ViewModels;
using CommandCenter;
using CommandCenter.CommunicationAbstraction;
using Common.Config.Attributes;
using Common.Config.TestSettings;
using Common.Config.TestSettings.Pta;
using Common.Core.Base;
using Common.Data.External;
using Common.Data.Services;
using Common.Data.TestObjects.AudObject;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Aud.SystemOutput;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.Localization;
using Common.Localization.Phrases;
using Common.Localization.Properties;
using Common.SettingsUi.ViewModels;
using Common.SuiteTools.Log;
using CoreEx;
using CoreEx.CommunicationAbstraction;
using Seldavex.MvvmTools.Bases;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Dialogs.MvvmDialog;
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Injection;
using Seldavex.MvvmTools.Logs;
using Modules.AudBaseModule.Messages;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Modules.AudBaseModule.ViewModels
{
	/// <summary>
	/// Transducers picked per output, with flags for picked transducers that are not calibrated and
	/// for outputs that have no transducer picked.
	/// </summary>
	internal class TransducerMapping
	{
		public bool IsNotCalibrated { get; set; }
		public bool IsNotSelected { get; set; }
		public IList<(OutputType, ITransducer)> TreansducerMap { get; set; }
	}
}
