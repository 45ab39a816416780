/*
 * A plain data holder for the chosen output type and transducer pairs, with two status flags. A
 * maintenance table line reads the pairs to check for any BC entry.
 */
using Common.Config.Attributes;
using Common.Config.TestSettings;
using Common.Data.External;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.SettingsUi.ViewModels;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Extensions;
using System.Collections.Generic;
using System.Windows.Threading;

namespace Modules.AudBaseModule.ViewModels
{
	internal class TransducerMapping
	{
		public bool IsNotCalibrated { get; set; }
		public bool IsNotSelected { get; set; }
		/// <summary>
		/// Each entry pairs an output type (Item1) with its transducer (Item2).
		/// </summary>
		public IList<(OutputType, ITransducer)> TreansducerMap { get; set; }
	}
}
