/*
 * Dialog for editing two monaural microphone calibration values: the NormalFq reference and the
 * Coupler125Hz value. Activate loads both into the numeric properties, which copy them into the
 * text properties the view edits. OnOK parses the texts back, writes both values and saves them.
 * If parsing or saving throws, a warning is shown instead. CalibrationTime reports the newest time
 * among all stored calibration entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Localization.Properties;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.HitModule.Views.Common;

namespace Modules.HitModule.ViewModels.Common
{
	public class HitMicCalibrationEntryViewModel : BaseDialogViewModel
	{
		private readonly IHitCalibration m_hitCalibration;
		private string m_refText;
		private string m_couplerText;
		private double m_ref = double.NaN;
		private double m_coupler = double.NaN;

		public HitMicCalibrationEntryViewModel(IHitCalibration hitCalibration)
		{
			m_hitCalibration = hitCalibration;
			m_buttons = new List<DialogButton>
			{
				new DialogButton(ButtonType.OK),
				new DialogButton(ButtonType.Cancel)
			};
			m_title = Resources.Microphone_Calibration;
			m_icon = new CalibrationIcon();
		}

		public string RefText
		{
			get => m_refText;
			set => SetProperty(value, ref m_refText);
		}

		public double Ref
		{
			get => m_ref;
			set
			{
				// The text is rewritten only when the number changes. Editing RefText never
				// updates Ref, so Ref keeps the loaded value until the next Activate.
				if (SetProperty(value, ref m_ref))
					RefText = m_ref.ToString();
			}
		}

		public string CouplerText
		{
			get => m_couplerText;
			set => SetProperty(value, ref m_couplerText);
		}

		public double Coupler
		{
			get => m_coupler;
			set
			{
				if (SetProperty(value, ref m_coupler))
					CouplerText = m_coupler.ToString();
			}
		}

		protected override void Activate()
		{
			Ref = m_hitCalibration.GetCalValue(Earside.Monaural, RemHitCalibrationType.NormalFq);
			Coupler = m_hitCalibration.GetCalValue(Earside.Monaural, RemHitCalibrationType.Coupler125Hz);
		}

		protected override bool OnOK()
		{
			try
			{
				// Both texts are parsed before anything is written, so a null, empty or
				// non-numeric entry changes no calibration value and ends in the warning below.
				if (!double.TryParse(m_refText, out double reference))
					throw new ArgumentException();
				if (!double.TryParse(m_couplerText, out double coupler))
					throw new ArgumentException();
				m_hitCalibration.SetCalValue(Earside.Monaural, RemHitCalibrationType.NormalFq, reference);
				m_hitCalibration.SetCalValue(Earside.Monaural, RemHitCalibrationType.Coupler125Hz, coupler);
				m_hitCalibration.Save(Earside.Right);
				// True is returned only after both writes and Save completed without throwing.
				return true;
			}
			catch (Exception e)
			{
				SuiteProps.WarningMessageBox(e.Message);
			}

			return false;
		}

		/// <summary>
		/// Entries are ordered newest first, so the first one's time is the latest; with no entries
		/// FirstOrDefault gives null and so does the property.
		/// </summary>
		public DateTime? CalibrationTime => m_hitCalibration.Calibration.Values
															.OrderByDescending(c => c.GetCalibrationTime())
															.FirstOrDefault()
															?.GetCalibrationTime();
		protected override FrameworkElement GenerateView()
		{
			return new HitMicCalibrationEntryView(this);
		}
	}
}
