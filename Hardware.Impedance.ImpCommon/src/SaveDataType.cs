/*
 * Selects which queued records a transfer sends: only the newest time, only those after the last
 * saved time, or all of them.
 */
using Common.Interfaces.Core.Impedance;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Runtime.ConstrainedExecution;
using System.Security.Principal;
using System.Windows.Threading;
using ToolsClr;

namespace Hardware.Impedance.ImpCommon
{
	public enum SaveDataType { Last, Unsaved, All }
}
