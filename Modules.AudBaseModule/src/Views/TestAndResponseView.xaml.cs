using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Modules.AudBaseModule.ViewModels;

namespace Modules.AudBaseModule.Views
{
	public partial class TestAndResponseView : UserControl
	{
		/// <summary>
		/// The other three flags default to false, so the start/stop button, test button and
		/// patient response stay hidden until a host sets them.
		/// </summary>
		private static readonly DependencyProperty StartStopButtonProperty = DependencyProperty.Register(
			nameof(StartStopButton),
			typeof(bool),
			typeof(TestAndResponseView));

		private static readonly DependencyProperty TestButtonProperty = DependencyProperty.Register(
			nameof(TestButton),
			typeof(bool),
			typeof(TestAndResponseView));

		private static readonly DependencyProperty PatientResponseProperty = DependencyProperty.Register(
			nameof(PatientResponse),
			typeof(bool),
			typeof(TestAndResponseView));

		/// <summary>
		/// The only flag here with a default of true, so the signal status shows unless a host
		/// turns it off.
		/// </summary>
		private static readonly DependencyProperty SignalStatusProperty = DependencyProperty.Register(
			nameof(SignalStatus),
			typeof(bool),
			typeof(TestAndResponseView),
			new PropertyMetadata(true));

		public TestAndResponseView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A click is a press of the start/stop key: the test's StartStop starts a stopped test and
		/// stops a running one on a press (true), and ignores a release. The toggle then shows
		/// whether the test runs, also where StartStop refused.
		/// </summary>
		private void StartStopClick(object sender, RoutedEventArgs e)
		{
			var test = (BaseAudiometryTestViewModel)DataContext;
			test.StartStopAction(true, null);
			((ToggleButton)sender).SetCurrentValue(ToggleButton.IsCheckedProperty, test.IsRunning);
		}

		public bool StartStopButton
		{
			get => (bool)GetValue(StartStopButtonProperty);
			set => SetValue(StartStopButtonProperty, value);
		}

		public bool TestButton
		{
			get => (bool)GetValue(TestButtonProperty);
			set => SetValue(TestButtonProperty, value);
		}
		
		public bool PatientResponse
		{
			get => (bool)GetValue(PatientResponseProperty);
			set => SetValue(PatientResponseProperty, value);
		}

		public bool SignalStatus
		{
			get => (bool)GetValue(SignalStatusProperty);
			set => SetValue(SignalStatusProperty, value);
		}
	}
}
