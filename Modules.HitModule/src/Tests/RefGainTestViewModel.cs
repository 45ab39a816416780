/*
 * Runs a reference gain check against the OSPL90 data set, showing and building its curves from
 * OSPL90 data. On activation and on every ear change, it recomputes the OSPL90 and full-on gain
 * high-frequency averages and stores them on the hit control. Start opens a modal dialog and
 * blocks until it closes. While the dialog is open, gain changes from the test are copied into the
 * dialog's reference level. Closing the dialog stops the test through Stop.
 */
using Common.Data.Hit.Common;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.SuiteTools;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Modules.HitModule.Views.Test;
using System;
using System.Linq;
using System.Windows;

namespace Modules.HitModule.ViewModels.Tests
{
	/// <summary>
	/// Reference gain check. Its curves are built from the OSPL90 data set, and OSPL90 and FOG
	/// high-frequency averages are taken from earlier measurements.
	/// </summary>
	class RefGainTestViewModel : FrequencyTestViewModel
	{
		private IReferenceGainTest m_refGainTest;
		private RefGainDialogViewModel m_refGainDialogViewModel;

		public RefGainTestViewModel(HitModuleViewModel hitModuleViewModel, HitTestWrapperViewModel hitTestViewModel)
			: base(hitModuleViewModel, hitTestViewModel, TestId.ReferenceTestGain)
		{
			m_name = EnumLocalizationConverter.Convert(TestId.ReferenceTestGain);
		}

		/// <summary>
		/// Fetched from the hit control on first read and cached for later calls.
		/// </summary>
		public override IHitTest HitTest => m_refGainTest ?? (m_refGainTest = HitControl.GetTest<IReferenceGainTest>());

		protected override void OnEarsideChanged()
		{
			base.OnEarsideChanged();
			UpdateHfa();
		}

		private void UpdateHfa()
		{
			// Get OSPL90 HFA
			var data = (HitProbeCurveData)GetDataSet(TestId.Ospl90)?.FirstOrDefault();
			HitControl.Ospl90Hfa = HitCurveViewModel.CalculateHfa(data, HitCurveType.Output, HitControl.HearingAid?.HfaFrequencies);

			// Get FOG HFA
			data = (HitProbeCurveData)GetDataSet(TestId.FullOnGain)?.FirstOrDefault();
			HitControl.FogHfa = HitCurveViewModel.CalculateHfa(data, HitCurveType.Gain, HitControl.HearingAid?.HfaFrequencies);

			// Tells bindings to re-read CanStart after the averages change.
			OnPropertyChanged(nameof(CanStart));
		}

		/// <summary>
		/// Always shows the OSPL90 data set, whatever id is passed in.
		/// </summary>
		protected override void UpdateDataSet(TestId? testId = null)
		{
			base.UpdateDataSet(TestId.Ospl90);
		}

		protected override IHitCurveViewModel CreateCurveViewModel(Earside earside, IHitCurveData dataCurve)
		{
			return CreateCurveViewModel(dataCurve, CurveType, earside, TestId.Ospl90);
		}

		public override void Activate(bool loadDefaults)
		{
			base.Activate(loadDefaults);
			UpdateHfa();
		}

		public override bool CanStart => m_refGainTest.TargetGain.HasValue;

		public override bool Start(bool autoStop)
		{
			// A repeated call while running is a no-op that reports success. A missing target gain
			// reports failure without opening the dialog.
			if (IsRunning) return true;

			var target = m_refGainTest.TargetGain;
			if (target == null) return false;

			m_refGainDialogViewModel = new RefGainDialogViewModel(m_hitTestViewModel.IsBatchRunning);
			m_refGainDialogViewModel.PropertyChanged += OnRefGainDialogViewModelPropertyChanged;

			// Unsubscribing first prevents a second handler if Start runs again after an earlier
			// run.
			m_refGainTest.PropertyChanged -= OnRefGainTestPropertyChanged;
			m_refGainTest.PropertyChanged += OnRefGainTestPropertyChanged;
			m_refGainDialogViewModel.Target = m_refGainTest.TargetGain.Value;
			// Cleared so the dialog shows no reference level until the test reports its first
			// gain.
			m_refGainDialogViewModel.RefLevel = null;

			m_refGainTest.Start();
			IsRunning = true;
			// Blocks until the dialog closes. In batch mode, a cancel also stops the whole batch.
			// The test is then stopped and the running flag cleared, and the method returns true
			// whatever the dialog result.
			var dialogResult = SuiteProps.Dialog.ShowDialog(m_refGainDialogViewModel);
			if (m_hitTestViewModel.IsBatchRunning && dialogResult.IsCancel()) m_hitTestViewModel.Stop();
			m_refGainTest.Stop();
			IsRunning = false;
			m_refGainDialogViewModel = null;

			return true;
		}

		private void OnRefGainDialogViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			// Hiding the dialog stops the test while IsRunning is still true, so the guard in Stop
			// lets it through.
			if (args.PropertyName == nameof(m_refGainDialogViewModel.IsShown) && !m_refGainDialogViewModel.IsShown)
				Stop();
		}

		public override void Stop()
		{
			// Stops the test and detaches the gain handler but leaves IsRunning set. Start clears
			// the flag after the dialog returns.
			if (!IsRunning) return;
			m_refGainTest.Stop();
			m_refGainTest.PropertyChanged -= OnRefGainTestPropertyChanged;
		}

		private void OnRefGainTestPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
		{
			// Copies each new gain reading into the dialog's reference level.
			if (args.PropertyName == nameof(m_refGainTest.Gain)) 
				m_refGainDialogViewModel.RefLevel = m_refGainTest.Gain;
		}

		protected override FrameworkElement GenerateView() => new FrequencyResponseView(this);
	}
}
