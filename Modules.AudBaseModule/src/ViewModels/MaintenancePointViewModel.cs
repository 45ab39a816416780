/*
 * Holds the state of one maintenance test point, meaning one frequency, level and ear side, and
 * lets the user skip that point's frequency. The skip command captures the owning line and the
 * parent view model. When run, it marks every point of that line with the same frequency as
 * skipped and hides their skip buttons. It raises the parent's skip counter once per marked point.
 * When the counter reaches 7, a warning is shown, and only once per parent.
 */
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Linq;

namespace Modules.AudBaseModule.ViewModels
{
	public class MaintenancePointViewModel : PropertyChangeHelper
	{
		private bool? m_isDistorted = null;
		private bool? m_isNoResponse = null;
		private bool? m_isPresented = null;
		private bool? m_showSkipButton = null;
		private bool? m_skipped = null;
		private bool? m_status = null;

		public Earside Earside { get; set; }
		public int? Frequency { get; set; }
		public bool IgnoreFrequency { get; set; }
		public bool? IsDistorted { get => m_isDistorted; set => SetProperty(value, ref m_isDistorted, nameof(IsDistorted)); }
		public bool? IsNoResponse { get => m_isNoResponse; set => SetProperty(value, ref m_isNoResponse, nameof(IsNoResponse)); }
		public bool? IsPresented { get => m_isPresented; set => SetProperty(value, ref m_isPresented, nameof(IsPresented)); }
		public int? Level { get; set; }
		public bool? ShowSkipButton { get => m_showSkipButton; set => SetProperty(value, ref m_showSkipButton, nameof(ShowSkipButton)); }
		public ManualCommand SkipCurrentFrequency { get; }
		public bool? SkipFrequency { get => m_skipped; set => SetProperty(value, ref m_skipped, nameof(SkipFrequency)); }
		public bool? Status { get => m_status; set => SetProperty(value, ref m_status, nameof(Status)); }

		public MaintenancePointViewModel(MaintenanceTableLineViewModel line, MaintenanceViewModel parent)
		{
			SkipCurrentFrequency = new ManualCommand(() =>
			{
				ManualSkippedFrequency(line, parent);
			});
		}

		private void ManualSkippedFrequency(MaintenanceTableLineViewModel line, MaintenanceViewModel parent)
		{
			// Only the frequency is matched, so on a line with both ears both points are marked,
			// this one included. For example, skipping 1000 on such a line raises SkippedLines by
			// 2.
			foreach(var point in line.Points.Where(f => f.Frequency == Frequency))
			{
				point.SkipFrequency = true;
				point.ShowSkipButton = false;
				parent.SkippedLines++;
			}

			// ShowedSkipWarning is set before the message box, so later skips past the threshold
			// do not show it again.
			if((parent.SkippedLines >= 7) && !parent.ShowedSkipWarning)
			{
				parent.ShowedSkipWarning = true;
				Common.SuiteTools.SuiteProps.WarningMessageBox(Resources.MaintenanceTesting_SkipServiceWarning);
			}
		}
	}
}
