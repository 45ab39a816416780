/*
 * A user control that exposes one bindable Visibility value, WithSound, as a dependency property;
 * the constructor only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Common.Icons;

public partial class SpeakerAmpIcon : UserControl
{
	#region properties

	/// <summary>
	/// The default is Hidden, so the value stays Hidden until a caller or binding sets it.
	/// </summary>
	public static readonly DependencyProperty WithSoundProperty = DependencyProperty.Register(nameof(WithSound), typeof(Visibility), typeof(SpeakerAmpIcon), new PropertyMetadata(Visibility.Hidden));

	/// <summary>
	/// Sound indicator visibility.
	/// </summary>
	public Visibility WithSound
	{
		get => (Visibility)GetValue(WithSoundProperty);
		set => SetValue(WithSoundProperty, value);
	}

	#endregion properties

	public SpeakerAmpIcon()
	{
		InitializeComponent();
	}
}
