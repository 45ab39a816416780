/*
 * Sets up a coupler response calibration dialog on top of the shared probe calibration base. It
 * fixes the calibrator to 24 octave bands, the given maximum frequency and a target level of 80.
 * It then replaces the buttons with View, Start, Stop and Close. The View command only sets
 * IsViewShown, and UpdateCommands refreshes it together with the base commands.
 */
using System.Windows;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.HitModule.Views.Common;
using Modules.RemModule.ViewModels.RemCommon;

namespace Modules.HitModule.ViewModels.Common
{
	public class CouplerResponseCalibrationViewModel : BaseProbeResponseCalibrationViewModel
	{
		private bool m_viewShown;

		/// <summary>
		/// Maximum frequency given to this dialog when it was constructed.
		/// </summary>
		private int m_maxFrequency;

		public CouplerResponseCalibrationViewModel(IRemHitCore hitCore, IRemHitCalibration calibration, int maxFrequency)
			: base(hitCore, calibration)
		{
			m_maxFrequency = maxFrequency;
			Calibrator.OctaveBands = 24;
			Calibrator.MaxFrequency = maxFrequency;
			Calibrator.TargetLevel = 80;

			// View can execute only while m_remCore is not running, and it is re-checked whenever
			// UpdateCommands runs.
			ViewCommand = new ManualCommand(() => IsViewShown = true, () => !m_remCore.IsRunning);

			
			// Clearing first leaves exactly these four buttons, in this order.
			Buttons.Clear();
			Buttons.Add(new DialogButton(ButtonType.Custom1, ViewCommand) { Label = Resources.View, HorizontalAlignment = HorizontalAlignment.Left });
			Buttons.Add(new DialogButton(ButtonType.Custom2, StartCommand) { Label = Resources.Start, HorizontalAlignment = HorizontalAlignment.Center });
			Buttons.Add(new DialogButton(ButtonType.Custom3, StopCommand) { Label = Resources.Stop, HorizontalAlignment = HorizontalAlignment.Center });
			Buttons.Add(new DialogButton(ButtonType.Close) { HorizontalAlignment = HorizontalAlignment.Right });
			Title = Resources.HitModuleViewModel_HitModuleViewModel_Coupler_calibration;

		}
		public int MaxFrequency { get { return m_maxFrequency; } }

		protected override FrameworkElement GenerateView()
		{
			return new CouplerResponseCalibrationView(this);
		}

		public bool IsViewShown
		{
			get => m_viewShown;
			set => SetProperty(value, ref m_viewShown);
		}

		public ManualCommand ViewCommand { get; }

		protected override void UpdateCommands()
		{
			base.UpdateCommands();
			ViewCommand.Update();
		}
	}
}
