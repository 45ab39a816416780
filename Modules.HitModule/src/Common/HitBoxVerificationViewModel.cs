/*
 * Runs a three-step check of a hit box and shows each result as a curve marked pass or fail. Start
 * resets all curves and runs the frequency response with pulsed pink noise, then a tone sweep,
 * then a level sweep at 1000 Hz; the two sweep commands run just one step. Results arrive through
 * the test's live-data event or its Finished state and go through ProcessData, which stores the
 * shaped points on the curve for the current phase. When the test's IsRunning drops, Validate
 * compares the curve's largest absolute value with 3 dB and either moves to the next phase or
 * stops. Activate sets up the core, the band calculator and the test event handler, and Deactivate
 * undoes them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Cores.Hit;
using Seldavex.MvvmTools.Commands;
using Seldavex.MvvmTools.Helpers.Implementations;
using Seldavex.MvvmTools.Helpers.Interfaces;
using Common.Interfaces;
using Common.Interfaces.Core.Hit;
using Common.Interfaces.Enums;
using Common.Data.Helpers.Calc;
using Common.Data.Hit.Common;
using Common.Data.Hit.InputOutput;
using Common.Icons;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Localization.Properties;
using Common.ElvaNia.Module.ViewModels.Hit;
using Common.ElvaNia.Module.ViewModels.Hit.InputOutput;
using Modules.HitModule.Views.Common;
using Common.SuiteTools;

namespace Modules.HitModule.ViewModels.Common
{
	/// <summary>
	/// View model for the hit box verification dialog
	/// </summary>
	/// <seealso cref="Seldavex.MvvmTools.Helpers.Implementations.BaseDialogViewModel" />
	public class HitBoxVerificationViewModel : BaseDialogViewModel
	{
		/// <summary>
		/// Signal level given to the frequency response test in the Response phase; the Sweep phase
		/// uses the 90 level below.
		/// </summary>
		private const int c_speakerReferenceLevel = 85;
		private const int c_sweepReferenceLevel = 90;
		/// <summary>
		/// Pass limit in dB for the largest absolute value on each checked curve. For example, a
		/// maximum of 2.4 passes and 3.1 fails.
		/// </summary>
		private const double c_deviation = 3.0;

		/// <summary>
		/// A curve is blue while it is being measured, then Validate sets it to green or red.
		/// </summary>
		private readonly Color m_failColor = Colors.DarkRed;
		private readonly Color m_passColor = Colors.DarkGreen;
		private readonly Color m_measureColor = Colors.DarkBlue;

		private readonly HitControl m_hitControl;
		private readonly HitCurveViewModel m_couplerCurve;
		private readonly HitCurveViewModel m_speakerCurve;
		private readonly HitCurveViewModel m_toneSweepCurve;
		private readonly InputOutputCurveViewModel m_levelSweepCurve;
		/// <summary>
		/// Always set through the HitTest property, so the LiveDataReady subscription follows the
		/// current test.
		/// </summary>
		private IHitTest m_hitTest;
		private string m_statusText;
		private TestPhase m_phase;
		/// <summary>
		/// Third-octave bin calculator for the speaker curve. It is built in Activate and cleared
		/// in Deactivate, so Response data can only be processed while the view is active.
		/// </summary>
		private FftRecalulations m_3oCalc;
		private bool m_isRunning;
		/// <summary>
		/// True when one of the sweep commands started a single phase; it stops
		/// OnTestPropertyChanged from moving on to the next phase.
		/// </summary>
		private bool m_singlePhase;

		#region Construction

		/// <summary>
		/// Initializes a new instance of the <see cref="HitBoxVerificationViewModel" /> class.
		/// </summary>
		/// <param name="hitControl"></param>
		public HitBoxVerificationViewModel(HitControl hitControl)
		{
			m_hitControl = hitControl;
			// Start is allowed only on real hardware (see CanStart) and only while nothing is
			// running; the sweep commands only need the dialog to be idle.
			StartCommand = new ManualCommand(Start, () => CanStart && !IsRunning);
			StopCommand = new ManualCommand(() => StopCmd(), () => IsRunning);
			StartToneSweepCommand = new ManualCommand(() => { m_singlePhase = true; StartTest(TestPhase.Sweep); }, () => !IsRunning);
			StartLevelSweepCommand = new ManualCommand(() => { m_singlePhase = true; StartTest(TestPhase.LevelSweep); }, () => !IsRunning);

			m_couplerCurve = new HitCurveViewModel(
				new HitProbeCurveData(),
				HitCurveType.Output,
				Earside.Undefined,
				InterpolationMethod.Linear)
			{
				LineThickness = 3
			};

			m_speakerCurve = new HitCurveViewModel(
				new HitProbeCurveData(),
				HitCurveType.Speaker,
				Earside.Undefined,
				InterpolationMethod.Cubic)
			{
				LineThickness = 3
			};

			m_toneSweepCurve = new HitCurveViewModel(
				new HitProbeCurveData(),
				HitCurveType.Speaker,
				Earside.Undefined,
				InterpolationMethod.Linear)
			{
				LineThickness = 3
			};

			m_levelSweepCurve = new InputOutputCurveViewModel(
				new InputOutputCurveData(),
				Earside.Undefined,
				InterpolationMethod.Linear)
			{
				LineThickness = 3
			};

			m_title = Resources.HitModuleViewModel_HitModuleViewModel_Hitbox_Verification;
			m_icon = new BoxCheckedIcon();

			// The Start and Stop buttons share their commands with the view, so UpdateCommands
			// refreshes these buttons as well.
			Buttons.Clear();
			Buttons.Add(new DialogButton(ButtonType.Start, StartCommand) { HorizontalAlignment = HorizontalAlignment.Center });
			Buttons.Add(new DialogButton(ButtonType.Stop, StopCommand) { HorizontalAlignment = HorizontalAlignment.Center });
			Buttons.Add(new DialogButton(ButtonType.Close) { HorizontalAlignment = HorizontalAlignment.Right });
		}

		#endregion

		#region Public protperies

		private HitControl HitControl => m_hitControl;

		private IHitTest HitTest
		{
			get => m_hitTest;
			// Moves the LiveDataReady handler from the old test to the new one, so only the
			// current test feeds ProcessData. Setting null detaches the handler, and setting the
			// same instance again does nothing, which avoids a second subscription.
			set
			{
				if (ReferenceEquals(value, m_hitTest))
					return;

				if (m_hitTest is IHitTestLiveData oldTest)
					oldTest.LiveDataReady -= OnLiveDataReady;

				m_hitTest = value;

				if (m_hitTest is IHitTestLiveData newTest)
					newTest.LiveDataReady += OnLiveDataReady;
			}
		}

		/// <summary>
		/// True if test is running
		/// </summary>
		public bool IsRunning
		{
			get => m_isRunning;
			set => SetProperty(value, ref m_isRunning);
		}

		/// <summary>
		/// Hit core
		/// </summary>
		public IHitCore HitCore => m_hitControl.HitCore;

		private ILevelRegulator LevelRegulator => HitCore.LevelRegulator;

		/// <summary>
		/// Coupler curve
		/// </summary>
		public HitCurveViewModel CouplerCurve => m_couplerCurve;

		/// <summary>
		/// Speaker curve
		/// </summary>
		public HitCurveViewModel SpeakerCurve => m_speakerCurve;

		/// <summary>
		/// Tone sweep curve
		/// </summary>
		public HitCurveViewModel ToneSweepCurve => m_toneSweepCurve;

		/// <summary>
		/// Level sweep curve
		/// </summary>
		public InputOutputCurveViewModel LevelSweepCurve => m_levelSweepCurve;

		/// <summary>
		/// Maximum frequency of current test
		/// </summary>
		public int MaxFrequency => m_hitControl.HitCore.MaxFrequency ?? 8000;
		#endregion

		#region Command related methods

		private bool CanStart => !m_hitControl.HitCore.Hardware.Device.IsSimulated;

		/// <summary>
		/// Full sequence: sets every curve to the measuring colour and clears its points and
		/// comment, then begins the Response phase.
		/// </summary>
		private void Start()
		{
			if (m_isRunning)
				return;

			IsRunning = true;
			m_singlePhase = false;
			m_phase = TestPhase.Response;
			StatusText = null;
			HitTest = HitControl.GetTest<IFrequencyResponseTest>();

			m_couplerCurve.OverrideColor = m_measureColor;
			m_speakerCurve.OverrideColor = m_measureColor;
			m_toneSweepCurve.OverrideColor = m_measureColor;
			m_levelSweepCurve.OverrideColor = m_measureColor;

			CouplerCurve.HitProbeCurveData.Points = null;
			CouplerCurve.Comment = null;

			SpeakerCurve.HitProbeCurveData.Points = null;
			SpeakerCurve.Comment = null;

			ToneSweepCurve.HitProbeCurveData.Points = null;
			ToneSweepCurve.Comment = null;

			LevelSweepCurve.InputOutputCurveData.Points = null;
			LevelSweepCurve.Comment = null;

			StartTest(TestPhase.Response);
		}

		private void StopCmd()
		{
			Stop();
		}

		/// <summary>
		/// forceUpdate skips the IsRunning guard so that the end-of-sequence paths still stop the
		/// test and refresh the commands.
		/// </summary>
		private void Stop(bool forceUpdate = false)
		{
			if (!IsRunning && !forceUpdate)
				return;

			IsRunning = false;
			HitTest.Stop();
			UpdateCommands();
		}

		/// <summary>
		/// The phase is stored before the switch because PresetTest and every later data and
		/// validation step branch on m_phase. The old test is stopped first so that it no longer
		/// reports while the next test is being set up.
		/// </summary>
		private void StartTest(TestPhase phase)
		{
			HitTest?.Stop();
			StatusText = null;
			IsRunning = true;
			m_phase = phase;

			switch (m_phase)
			{
				case TestPhase.Response:
					HitTest = HitControl.GetTest<IFrequencyResponseTest>();

					m_couplerCurve.OverrideColor = m_measureColor;
					m_speakerCurve.OverrideColor = m_measureColor;

					CouplerCurve.HitProbeCurveData.Points = null;
					SpeakerCurve.HitProbeCurveData.Points = null;
					break;

				case TestPhase.Sweep:
					HitTest = HitControl.GetTest<IFrequencyResponseTest>();

					m_toneSweepCurve.OverrideColor = m_measureColor;

					ToneSweepCurve.HitProbeCurveData.Points = null;
					break;

				case TestPhase.LevelSweep:
					HitTest = HitControl.GetTest<IInputOutputTest>();

					m_levelSweepCurve.OverrideColor = m_measureColor;

					LevelSweepCurve.InputOutputCurveData.Points = null;
					break;
			}

			// Must come after HitTest is assigned and before Start, because PresetTest casts
			// HitTest to the type the phase expects and configures nothing if that cast fails.
			PresetTest();
			HitTest.Start();
			UpdateCommands();
		}

		/// <summary>
		/// Moves on in the order the TestPhase enum is declared. Reordering the enum changes the
		/// sequence.
		/// </summary>
		private bool NextTest()
		{
			int enumCount = Enum.GetNames(typeof(TestPhase)).Length;

			// There are three phases: Response (0) moves to Sweep, Sweep (1) moves to LevelSweep,
			// and LevelSweep (2) gives 3, which is not below 3, so the run stops and false is
			// returned.
			if ((int)m_phase + 1 >= enumCount)
			{
				Stop(true);
				return false;
			}

			HitTest?.Stop();
			StartTest(m_phase + 1);
			return true;
		}

		/// <summary>
		/// Writes the per-phase signal settings onto the test and the shared core. Every phase sets
		/// 24 octave bands, while the tolerance is 2.5 for Response, cleared for Sweep and 1.0 for
		/// LevelSweep.
		/// </summary>
		private void PresetTest()
		{
			switch (m_phase)
			{
				case TestPhase.Response:
					if (HitTest is IFrequencyResponseTest response)
					{
						response.Level = c_speakerReferenceLevel;
						response.SignalType = HitSignalType.PulsedPinkNoise;
						HitCore.OctaveBands = 24;
						HitCore.Tolerance = 2.5; // we are comparing values up to 3 dB, so gain smaller then 0.5 dB may not be actually recognized
					}
					break;

				case TestPhase.Sweep:
					if (HitTest is IFrequencyResponseTest toneSweep)
					{
						toneSweep.Level = c_sweepReferenceLevel;
						toneSweep.SignalType = HitSignalType.ToneSweep;
						HitCore.OctaveBands = 24;
						HitCore.Tolerance = null;
					}
					break;

				case TestPhase.LevelSweep:
					if (HitTest is IInputOutputTest levelSweep)
					{
						// The level sweep runs at one frequency with a step of 5; ProcessData
						// copies the points it returns as they are.
						levelSweep.Frequencies = new List<int> { 1000 };
						levelSweep.LevelStep = 5;
						HitCore.OctaveBands = 24;
						HitCore.Tolerance = 1.0;
					}
					break;
			}
		}
		#endregion

		#region Protected Overrides of BaseDialogViewModel

		/// <summary>
		/// Called when the view is being activated.
		/// </summary>
		protected override void Activate()
		{
			base.Activate();

			HitTest = HitControl.GetTest<IFrequencyResponseTest>();
			HitCore.OctaveBands = 24;
			HitCore.ImmediateAveragingTime = 3;
			HitCore.MeasurementTime = 5;

			// The bins depend only on MaxFrequency, so they are built once per activation: 3 bands
			// per octave starting from 125.
			if (m_3oCalc == null)
			{
				m_3oCalc = new FftRecalulations();
				m_3oCalc.CalcBins(3, 125, MaxFrequency);
			}

			// Subscribed here and removed in Deactivate, so state changes reach this view model
			// only while it is shown.
			HitControl.TestPropertyChanged += OnTestPropertyChanged;
		}

		/// <summary>
		/// Called when the view is being deactivated.
		/// </summary>
		protected override void Deactivate()
		{
			// Stop runs while HitTest is still set, because Stop calls HitTest.Stop(); HitTest is
			// set to null further down.
			Stop();
			HitCore.OctaveBands = null;
			HitCore.AveragingTime = null;
			HitCore.AveragingMode = null;
			HitCore.MeasurementTime = null;
			HitCore.Tolerance = null;
			m_3oCalc = null;

			CouplerCurve.HitProbeCurveData.Points = null;
			SpeakerCurve.HitProbeCurveData.Points = null;
			ToneSweepCurve.HitProbeCurveData.Points = null;
			LevelSweepCurve.InputOutputCurveData.Points = null;

			// Resets the core only after its settings are cleared and the test is stopped; setting
			// HitTest to null then removes the live-data handler.
			HitCore.ResetState();
			HitTest = null;
			HitControl.TestPropertyChanged -= OnTestPropertyChanged;

			base.Deactivate();
		}

		private void UpdateCommands()
		{
			StartCommand.Update();
			StopCommand.Update();
			StartToneSweepCommand.Update();
			StartLevelSweepCommand.Update();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Test result string
		/// </summary>
		public string StatusText
		{
			get => m_statusText;
			set => SetProperty(value, ref m_statusText);
		}

		#endregion

		private void OnTestPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			switch (args.PropertyName)
			{
				case nameof(IHitTest.IsRunning):
					// This reacts only to the falling edge of a test we started ourselves. When
					// validation passes, the sequence chains into the next phase, unless only a
					// single phase was requested. When it fails, the whole run stops.
					if (IsRunning && !HitTest.IsRunning)
					{
						if (Validate() && !m_singlePhase)
							NextTest();
						else
							Stop(true);
					}
					break;

				// A finished test hands its data to ProcessData here; the IsRunning case above
				// validates that data.
				case nameof(IHitTest.TestState):
					if (HitTest.TestState == HitTestState.Finished)
						OnTestFinished();
					break;
			}
		}

		/// <summary>
		/// Writes a comment such as "Pass, Deviation: 2.4 dB" and colours the curve green for pass
		/// or red for fail.
		/// </summary>
		private void SetCurveResult(HitCurveViewModel curveVm, string text, bool pass)
		{
			curveVm.Comment = (pass ? Resources.Pass : Resources.Fail) + ", " + text;
			curveVm.OverrideColor = pass ? m_passColor : m_failColor;
		}

		private void SetCurveResult(HitCurveViewModel curveVm, bool pass, double deviation)
		{
			SetCurveResult(curveVm, $"{Resources.Deviation}: {deviation:N1} {Resources.dB}", pass);
		}

		/// <summary>
		/// Returns false without marking any curve when the current phase's curve has no points,
		/// and that ends the run. A level regulator error only fills StatusText and does not fail
		/// the check.
		/// </summary>
		private bool Validate()
		{
			bool pass = true;
			double deviation = 0.0;

			if (LevelRegulator.ErrorState != RegulationErrorState.NoError)
			{
				StatusText = LevelRegulator.ErrorText;
			}

			switch (m_phase)
			{
				case TestPhase.Response:
					var coupleData = CouplerCurve.HitProbeCurveData?.Points;
					if (coupleData == null)
						return false;

					// The coupler is judged on Gain and the speaker on Input. Both must be within
					// 3 dB for the Response phase to pass.
					deviation = coupleData.Max(p => Math.Abs(p.Gain));
					pass = deviation <= c_deviation;
					SetCurveResult(CouplerCurve, pass, deviation);

					var speakerData = SpeakerCurve.HitProbeCurveData.Points;

					deviation = speakerData.Max(p => Math.Abs(p.Input));
					SetCurveResult(SpeakerCurve, deviation <= c_deviation, deviation);
					pass = pass && deviation <= c_deviation;
					break;

				case TestPhase.Sweep:

					var sweepData = ToneSweepCurve.HitProbeCurveData?.Points;
					if (sweepData == null)
						return false;

					deviation = sweepData.Max(p => Math.Abs(p.Input));
					pass = deviation <= c_deviation;
					SetCurveResult(ToneSweepCurve, pass, deviation);
					break;

				case TestPhase.LevelSweep:

					var levelData = LevelSweepCurve.HitProbeCurveData?.Points;
					if (levelData == null)
						return false;

					deviation = levelData.Max(p => Math.Abs(p.Gain));
					pass = deviation <= c_deviation;
					SetCurveResult(LevelSweepCurve, pass, deviation);
					break;
			}

			// For the Response phase, the deviation sent here is the speaker value, because that
			// is the last value assigned.
			if (!pass)
				SuiteProps.Resolve<ITelemetryControl>()?.Event("HitValidationFail", m_phase.ToString(), new[] { ("Deviation", (object)deviation) });

			return pass;
		}

		/// <summary>
		/// Passes each point by reference to Calc.Multiply with the factor and returns the same
		/// array, so the input array is the one that changes.
		/// </summary>
		private ProbePoint[] ReduceGain(ProbePoint[] points, double gain = 0.7)
		{
			void dl(ref ProbePoint p) => Calc.Multiply(ref p, gain);
			Calc.ForEach(points, dl);
			return points;
		}

		/// <summary>
		/// Subtracts the mean Input from each point in place. For example, inputs 84, 85 and 86
		/// have a mean of 85 and become -1, 0 and 1, which makes Validate measure spread around the
		/// mean rather than the absolute level.
		/// </summary>
		private ProbePoint[] NormalizeInput(ProbePoint[] points)
		{
			double average = Calc.Sum(points, i => points[i].Input) / points.Length;
			for (int i = 0; i < points.Length; i++)
			{
				points[i].Input -= average;
			}
			return points;
		}

		private void ProcessData(ProbePoint[] points)
		{
			// ToArray gives a new array, so the in-place scaling and normalising below never work
			// on the array the test passed in.
			points = points.ToArray();

			switch (m_phase)
			{
				case TestPhase.Response:
					// If Smooth returns null, the unsmoothed points are used. The scaled points
					// become the coupler curve and are also the input for the speaker curve below.
					points = ReduceGain(Calc.Smooth(points, 5) ?? points, 0.7);
					CouplerCurve.HitProbeCurveData.Points = points;
					// The speaker curve is the coupler data regrouped into the third-octave bins
					// from Activate, then centred on its mean Input.
					SpeakerCurve.HitProbeCurveData.Points = NormalizeInput(m_3oCalc.Calc(points, true));
					break;

				case TestPhase.Sweep:
					// Sweep data gets wider smoothing than Response (7 instead of 5) and a milder
					// scale (0.85 instead of 0.7) before it is centred.
					points = ReduceGain(Calc.Smooth(points, 7) ?? points, 0.85);
					ToneSweepCurve.HitProbeCurveData.Points = NormalizeInput(points);
					break;

				case TestPhase.LevelSweep:
					// Each point goes through the ProbePoint copy constructor, and the values are
					// stored without smoothing or scaling.
					LevelSweepCurve.HitProbeCurveData.Points = points.Select(p => new ProbePoint(ref p)).ToArray();
					break;
			}
		}

		/// <summary>
		/// A test that returns probe points wins. Otherwise an input/output test's first result set
		/// is used, which matches the single frequency set in PresetTest.
		/// </summary>
		private void OnTestFinished()
		{
			if (HitTest is IHitTestProbePointsResult probePointsResult)
			{
				ProcessData(probePointsResult.ResultData);
				return;
			}

			if (HitTest is IInputOutputTest ioTest)
			{
				ProcessData(ioTest.ResultData[0]);
			}
		}

		/// <summary>
		/// Live data goes through the same path as final results, so the curve updates while the
		/// test runs.
		/// </summary>
		private void OnLiveDataReady(ProbePoint[] points)
		{
			ProcessData(points);
		}
		#region Constants

		/// <summary>
		/// The declaration order sets the sequence NextTest follows, and its length marks the end
		/// of the run.
		/// </summary>
		private enum TestPhase
		{
			Response,
			Sweep,
			LevelSweep
		}
		#endregion

		#region Commands

		/// <summary>
		/// Command for start test sequence
		/// </summary>
		public ManualCommand StartCommand { get; }

		/// <summary>
		/// Command for stop current test
		/// </summary>
		public ManualCommand StopCommand { get; }

		/// <summary>
		/// Command for start only tone sweep test
		/// </summary>
		public ManualCommand StartToneSweepCommand { get; }

		/// <summary>
		/// Command for start only level sweep test
		/// </summary>
		public ManualCommand StartLevelSweepCommand { get; }
		#endregion

		#region Overrides of BaseDialogViewModel

		/// <summary>
		/// Called when the dialog view is requested.
		/// </summary>
		/// <returns>
		/// Instance of <see cref="T:System.Windows.FrameworkElement" /> which represent the dialogs view.
		/// </returns>
		protected override FrameworkElement GenerateView()
		{
			return new HitBoxVerificationView(this);
		}
		#endregion
	}
}
