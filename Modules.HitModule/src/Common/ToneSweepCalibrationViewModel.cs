/*
 * Runs a tone sweep calibration up to a given maximum frequency and shows the measured levels next
 * to the calibration curve. Start begins the sweep and subscribes OnStablePoints, which replaces
 * both curves with each batch of stable points and the sweep results so far. On an IsRunning
 * change, a sweep whose last point equals MaxFrequency is copied into the stored calibration and
 * saved to the device. Deactivate unhooks the handlers, resets the core and sets each calibrator
 * measurement mode to RecThresAriCon. Holding Ctrl+A while the dialog activates shows the
 * calibration curve.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Common.Data.Hit.Common;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.HitModule.Views.Common;

namespace Modules.HitModule.ViewModels.Common
{
	public class ToneSweepCalibrationViewModel : BaseDialogViewModel
	{
        private readonly Cores.Hit.HitControl m_hitControl;
        private readonly HitProbeCurveData m_curveData;
        private readonly HitProbeCurveData m_calCurveData;
        private readonly HitCurveViewModel m_hitCurveViewModel;
        private readonly HitCurveViewModel m_calCurveViewModel;
        private readonly int m_maxFrequency;
        private bool m_showCalibrationCurve;

        public ToneSweepCalibrationViewModel(Cores.Hit.HitControl hitControl, int maxFrequency)
		{
			m_hitControl = hitControl;
			m_maxFrequency = maxFrequency;
			m_curveData = new HitProbeCurveData();
			m_calCurveData = new HitProbeCurveData();
			m_hitCurveViewModel = new HitCurveViewModel(m_curveData, HitCurveType.Levels, Earside.Monaural);
			m_calCurveViewModel = new HitCurveViewModel(m_calCurveData, HitCurveType.Levels, Earside.Monaural);
			// Start is enabled only while the core is idle and Stop only while it runs. Both are
			// refreshed on every IsRunning change.
			StartCommand = new ManualCommand(() => Start(), () => !HitCore.IsRunning);
			StopCommand = new ManualCommand(() => Stop(), () => HitCore.IsRunning);

			m_title = Resources.ToneSweepCalibration;
			m_icon = new SignalToneSweepIcon();
			Buttons.Clear();
			Buttons.Add(new DialogButton(ButtonType.Custom2, StartCommand) {Label = Resources.Start, HorizontalAlignment = HorizontalAlignment.Center});
			Buttons.Add(new DialogButton(ButtonType.Custom3, StopCommand) {Label = Resources.Stop, HorizontalAlignment = HorizontalAlignment.Center});
			Buttons.Add(new DialogButton(ButtonType.Close) {HorizontalAlignment = HorizontalAlignment.Right});
		}

		private Cores.Hit.IHitCore HitCore => m_hitControl.HitCore;

		protected override void Activate()
		{
			// If there is no calibration or no stored sweep, Points stays null. Otherwise each
			// stored point is copied into a new ProbePoint.
			m_calCurveData.Points = HitCore.HitCalibration?.ToneSweepCalibration?
				.Select(p => new ProbePoint(ref p))
				.ToArray();
			// Paired with the removal in Deactivate.
			HitCore.PropertyChanged += OnHitCorePropertyChanged;

			// Enable calibration view.
			if (KeyboardHelper.IsCtrlDown && KeyboardHelper.IsKeyDown(System.Windows.Input.Key.A))
			{
				ShowCalibrationCurve = true;
			}
		}

		protected override void Deactivate()
		{
			HitCore.PropertyChanged -= OnHitCorePropertyChanged;
			HitCore.OnStableData -= OnStablePoints;
			HitCore.ResetState();
			// Only the concrete HitCore exposes CalibratorMeasurement; other core implementations
			// skip the mode reset.
			var remHitCore = HitCore as Cores.Hit.HitCore;
			if (remHitCore != null)
			{
				foreach (var hasMeasurement in remHitCore.CalibratorMeasurement)
				{
					hasMeasurement.Mode = Cores.Core.RemHit.CalibratorMeasurement.CalibratorMode.RecThresAriCon;
				}
			}
			System.GC.Collect();
		}

		public int MaxFrequency
		{
			get { return m_maxFrequency; }
		}

		private void Start()
		{
			HitCore.StartSweepCalibration(MaxFrequency);
			// Both curves are cleared so that results from an earlier sweep are not shown during
			// the new one.
			m_calCurveData.Points = null;
		    m_curveData.Points = null;
            // Removing before adding keeps a single subscription even when Start runs more than
            // once.
            HitCore.OnStableData -= OnStablePoints;
			HitCore.OnStableData += OnStablePoints;
        }

        private void Stop()
		{
			HitCore.Stop();
            HitCore.OnStableData -= OnStablePoints;
			// After stopping, the calibration curve returns to the stored calibration and the live
			// curve is cleared.
			m_calCurveData.Points = HitCore.HitCalibration?.ToneSweepCalibration?
				.Select(p => new ProbePoint(ref p))
				.ToArray();
			m_curveData.Points = null;
        }

		/// <summary>
		/// The ear side is ignored. Each call replaces both curves rather than appending to them.
		/// </summary>
		private void OnStablePoints(Earside earside, ProbePoint[] points)
		{
            m_curveData.Points = points;
            m_calCurveData.Points = HitCore.SweepCalibration?
				.Select(p => new ProbePoint(ref p))
				.ToArray();
        }

		private void Save()
		{
			using (new WaitCursor())
			{
				// ToArray gives the stored calibration its own array instead of the live
				// collection. A false result shows an error, but exceptions from Save are not
				// caught here.
				HitCore.HitCalibration.ToneSweepCalibration = HitCore.SweepCalibration.ToArray();
				var success = HitCore.HitCalibration.Save(Earside.Right);
				if (success == false)
				{
					SuiteProps.ErrorMessageBox("Error while saving calibration to device.");
				}
			}
		}

		private void OnHitCorePropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(IRemHitCore.IsRunning):
					// Runs on every IsRunning change and saves only a sweep that reached exactly
					// MaxFrequency. With MaxFrequency 8000, a sweep whose last point is 8000 is
					// saved, while one stopped at 4000 is not.
					if (HitCore.SweepCalibration != null && HitCore.SweepCalibration.Count > 0)
					{
						if (HitCore.SweepCalibration.LastOrDefault().Frequency == MaxFrequency)
						{
							Save();
						}
					}
					StartCommand.Update();
					StopCommand.Update();
					break;
			}
		}

		public HitCurveViewModel HitCurveViewModel
		{
			get { return m_hitCurveViewModel; }
		}

		public HitCurveViewModel CalibrationCurveViewModel
		{
			get { return m_calCurveViewModel; }
		}

		public bool ShowCalibrationCurve
		{
			get => m_showCalibrationCurve;
			set => SetProperty(value, ref m_showCalibrationCurve);
		}

		public ManualCommand StartCommand { get; }

		public ManualCommand StopCommand { get; }

		protected override FrameworkElement GenerateView()
		{
			return new ToneSweepCalibrationView(this);
		}
	}
}
