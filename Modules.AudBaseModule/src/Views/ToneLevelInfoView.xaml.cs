/*
 * Tone level information panel that exposes a bindable HideFrequency flag through a dependency
 * property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.AudBaseModule.Views
{
	public partial class ToneLevelInfoView : UserControl
	{
		/// <summary>
		/// Registered without metadata, so HideFrequency is false unless a binding or setter
		/// changes it.
		/// </summary>
		private static readonly DependencyProperty HideFrequencyProperty = DependencyProperty.Register(
			nameof(HideFrequency),
			typeof(bool),
			typeof(ToneLevelInfoView));

		public bool HideFrequency
		{
			get => (bool)GetValue(HideFrequencyProperty);
			set => SetValue(HideFrequencyProperty, value);
		}

		public ToneLevelInfoView()
		{
			InitializeComponent();
		}
	}
}
